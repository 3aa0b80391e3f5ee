using System;
using VellaVo.C3DTools.Example;

// The host's part: builds the sample drawing, then answers each line typed as Civil 3D's command line would.
foreach (string line in SampleDrawing.Build())
{
    Console.WriteLine(line);
}
CommandLine commandLine = new CommandLine();
Console.Write("Command: ");
string input;
while ((input = Console.ReadLine()) != null)
{
    Console.WriteLine(commandLine.Run(input));
    Console.Write("Command: ");
}
Console.WriteLine();
