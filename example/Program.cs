// The host's part, the browser: opens the page named on the command line (pages folder, partition key,
// row key), then carries out the user's actions from standard input, one a line, printing what the page prints.
using System;
using System.IO;
using ScriptSharp;

var pages = args.Length > 0 ? args[0] : "example/pages";
var act = PageHost.Open("MinionsEdit", "MinionsEdit.Classes.EditPage", Path.GetFullPath(pages),
	args.Length > 1 ? args[1] : "demo", args.Length > 2 ? args[2] : "home", out var opening);
Console.Write(opening);
string line;
while ((line = Console.ReadLine()) != null)
	Console.Write(act(line));
