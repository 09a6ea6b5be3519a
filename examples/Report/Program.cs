/*
 * Runs the breaking-change report on the single assembly path given and prints every report
 * property found by reflection, except ProblematicApis, which it prints as a count followed by one
 * indented line per entry. Any other argument count prints usage to stderr and exits with 1.
 */
using System;
using FensaTo.BreakingChangeAnalysis;

// Prints the breaking-change report of the assembly named on the command line.
if (args.Length != 1)
{
    Console.Error.WriteLine("usage: dotnet run --project examples/Report -- <assembly path>");
    return 1;
}

var report = new BreakingChangeReportGenerator().ProduceReport(args[0]);
foreach (var property in typeof(AssemblyReport).GetProperties())
{
    if (property.Name != nameof(AssemblyReport.ProblematicApis))
    {
        Console.WriteLine($"{property.Name}: {property.GetValue(report)}");
    }
}
Console.WriteLine($"ProblematicApis: {report.ProblematicApis.Count}");
foreach (var api in report.ProblematicApis)
{
    Console.WriteLine($"  {api}");
}
return 0;
