using System;
using System.IO;
using Utils;

// "ZIPFILE FOLDER" unpacks that zip file; "FOLDER" unpacks the sample.zip embedded here.
if (args.Length == 2)
{
	using (var zipStream = File.OpenRead(args[0]))
		Zip.ExtractZipStream(zipStream, args[1]);
}
else
	Zip.ExtractZipResource(args[0], typeof(Program), "sample.zip");
Console.WriteLine("Unpacked into " + args[^1]);
