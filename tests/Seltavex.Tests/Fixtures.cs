using System;
using System.IO;

namespace Seltavex.Tests
{
    /// <summary>
    /// The compiled fixture program (tests/Fixture), copied beside the tests by the build.
    /// </summary>
    static class Fixtures
    {
        public static string FixturePath => Path.Combine(AppContext.BaseDirectory, "Fixture.exe");

        public static byte[] FixtureBytes() => File.ReadAllBytes(FixturePath);
    }
}
