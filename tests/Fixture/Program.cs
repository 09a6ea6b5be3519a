/*
 * Gives the tests a compiled assembly with many kinds of metadata: an assembly-level type
 * forwarder and custom attributes whose arguments cover strings, integers, bools, enums, types,
 * arrays and named fields and properties; generic types and methods with constraints; explicit
 * layout; a P/Invoke; and a function-pointer field. Its method bodies include nested exception
 * handlers, a switch and a loop. Main runs Box, Describe and Guarded once. Legacy uses the
 * framework types that the report tests expect to be listed as moved or removed.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.Remoting;
using System.Runtime.Serialization.Formatters.Binary;
using System.Web;

[assembly: TypeForwardedTo(typeof(System.Uri))]
[assembly: Fixture.Marker("assembly", 7, -1, true, Fixture.Color.Blue, typeof(string), new[] { 1, 2 }, Note = "field", Level = 3)]

namespace Fixture
{
    public enum Color : short
    {
        Red = 1,
        /// <summary>
        /// The short underlying type and the negative value mean attribute blobs carry a two-byte
        /// enum argument with its sign bit set.
        /// </summary>
        Blue = -1
    }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public sealed class MarkerAttribute : Attribute
    {
        /// <summary>
        /// There is one parameter each of string, int, short, bool, enum, Type and array, so each
        /// use of the attribute encodes a fixed argument of every one of these kinds. The body
        /// stores nothing.
        /// </summary>
        public MarkerAttribute(string name, int count, short small, bool flag, Color color, Type type, int[] values) { }

        public string Note;

        /// <summary>
        /// Tag is typed object, so a named argument such as Tag = Color.Blue is written with its
        /// enum type alongside the value.
        /// </summary>
        public object Tag;

        public int Level { get; set; }
    }

    public interface IShape
    {
        double Area();
    }

    public abstract class Shape : IShape
    {
        public const int Sides = 0;

        public abstract double Area();

        public virtual string Name => "shape";

        public event EventHandler Changed;

        protected void OnChanged() => Changed?.Invoke(this, EventArgs.Empty);
    }

    [Serializable]
    public class Circle : Shape
    {
        public const double Pi = 3.5;

        /// <summary>
        /// PrimeSum reads this array with ldsfld, which the PrimeSum listing test expects to see.
        /// </summary>
        private static readonly int[] Primes = { 2, 3, 5, 7, 11, 13, 17, 19 };

        public Circle() : this(1.5) { }

        /// <summary>
        /// Main passes 2, so the box holds a circle with radius 2.
        /// </summary>
        public Circle(double radius = 1.5) { Radius = radius; }

        public double Radius { get; set; }

        public override double Area() => Pi * Radius * Radius;

        public override string Name => "circle";

        public static int PrimeSum()
        {
            var sum = 0;
            // The loop's condition is compiled after its body, so the listing starts with a
            // forward branch to the test. The sum of the eight primes is 77.
            for (var i = 0; i < Primes.Length; i++)
            {
                sum += Primes[i];
            }
            return sum;
        }

        public class Nested
        {
            public int Value;
        }
    }

    /// <summary>
    /// Circle meets every constraint: it is a class, it implements IShape through Shape, and it has
    /// a public parameterless constructor.
    /// </summary>
    public class Box<T> where T : class, IShape, new()
    {
        public List<T> Items = new List<T>();

        public TOut Convert<TOut>(T item, Func<T, TOut> convert) => convert(item);
    }

    /// <summary>
    /// Both fields start at offset 0, so they share the same four bytes. CharSet.Unicode selects
    /// the Unicode string format for the type.
    /// </summary>
    [StructLayout(LayoutKind.Explicit, CharSet = CharSet.Unicode)]
    public struct Overlay
    {
        [FieldOffset(0)] public int Whole;
        [FieldOffset(0)] public float Real;
    }

    public class FixtureError : Exception
    {
        public FixtureError(string message) : base(message) { }
    }

    public class ParseError : FixtureError
    {
        public ParseError(string message) : base(message) { }
    }

    public static class Native
    {
        /// <summary>
        /// The method is extern and has no IL body, so it has no method RVA.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern int GetTickCount();

        public static unsafe delegate*<int, string, bool> Check;
    }

    /// <summary>
    /// Passes null for the Type and array arguments, next to a boxed enum for the object field and
    /// a property value.
    /// </summary>
    [Marker("none", 0, 0, false, Color.Red, null, null, Tag = Color.Blue, Level = 5)]
    public static class Program
    {
        public static FixtureError LastError;

        public static int Main(string[] args)
        {
            var box = new Box<Circle>();
            box.Items.Add(new Circle(2));
            // With radius 2 the area is 3.5 × 2 × 2 = 14.
            var area = box.Convert<double>(box.Items[0], c => c.Area());
            Console.WriteLine(Describe(args.Length) + area);
            // With no arguments Guarded receives null and returns -1, and the line printed before
            // it is "none14".
            return Guarded(args.Length > 0 ? args[0] : null);
        }

        public static string Describe(int count)
        {
            // Cases 0 to 3 compile to one switch instruction with four targets, and default is
            // reached by the branch after it. ILTests relies on this.
            switch (count)
            {
                case 0: return "none";
                case 1: return "one";
                case 2: return "two";
                case 3: return "three";
                default: return "many";
            }
        }

        /// <summary>
        /// Returns the parsed number, or -1 for null input, or -2 for text that is not a number. A
        /// value outside the int range raises OverflowException, which no clause here handles.
        /// Every path prints "done".
        /// </summary>
        public static int Guarded(string text)
        {
            List<FixtureError> errors = new List<FixtureError>();
            try
            {
                if (text == null)
                {
                    throw new FixtureError("no text");
                }
                return int.Parse(text);
            }
            catch (FixtureError error) when (error.Message.Length > 0)
            {
                errors.Add(error);
                // Boxing the error and casting it back produces the castclass that the Guarded
                // listing test expects.
                object boxed = error;
                LastError = (FixtureError)boxed;
                return -1;
            }
            catch (FixtureError)
            {
                return -3;
            }
            catch (FormatException)
            {
                return -2;
            }
            finally
            {
                Console.WriteLine("done");
            }
        }

        public static unsafe int First(int[] values)
        {
            fixed (int* p = values)
            {
                return *p;
            }
        }

        /// <summary>
        /// The ref, out and two-dimensional array parameters put byref and multi-dimensional array
        /// types into the method signature.
        /// </summary>
        public static void Fill(ref int target, out string text, int[,] grid)
        {
            target = grid[0, 0];
            text = "filled";
        }

        /// <summary>
        /// Each of these framework members appears in the report test's list of flagged APIs. The
        /// WriteLine keeps every value in use.
        /// </summary>
        public static void Legacy()
        {
            var formatter = new BinaryFormatter();
            var proxy = RemotingServices.IsTransparentProxy(formatter);
            var connection = new SqlConnection("Server=.");
            var factory = SqlClientFactory.Instance;
            var context = HttpContext.Current;
            Console.WriteLine($"{proxy}{connection}{factory}{context}");
        }
    }
}
