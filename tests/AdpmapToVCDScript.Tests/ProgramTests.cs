/*
 * The tests run the converter end to end by invoking its entry point with a file path, then check
 * the exit code. For a converted file they read the resulting .vsf back through
 * VCDScripterFile.XmlToObject. The unit number comes from the file name, and six ";" header lines
 * precede the data rows.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace AdpmapToVCDScript.Tests
{
    /// <summary>
    /// Runs the program through its own entry point, as a start or a dropped file does.
    /// </summary>
    public class ProgramTests
    {
        /// <summary>
        /// These are six header lines, each starting with ";", as every accepted input here has.
        /// </summary>
        private const string Header = ";1\n;2\n;3\n;4\n;5\n;6\n";

        /// <summary>
        /// Starts Main with the given arguments; the program waits for Enter after its messages.
        /// </summary>
        private static int Run(params string[] args)
        {
            // An empty input stream makes the wait for Enter hit end of input at once, so no test
            // blocks.
            Console.SetIn(new StringReader(""));
            // The args array is passed as the single string[] argument of Main.
            return ((int)typeof(VCDScripterFile).Assembly.EntryPoint.Invoke(null, new object[] { args }));
        }

        /// <summary>
        /// Writes a file into a fresh temp folder and returns its full path.
        /// </summary>
        private static string Write(string name, string content)
        {
            // A fresh folder per call keeps same-named files from colliding between tests.
            string folder = Directory.CreateTempSubdirectory().FullName;
            string path = Path.Combine(folder, name);
            File.WriteAllText(path, content);
            return (path);
        }

        [Fact]
        public void ConvertsAnAdpmapIntoAVsfScript()
        {
            // "Value  " comes out trimmed to "Value". "Light, 3 ,%" yields "Light, 3", the text
            // between the first and last comma with outer spaces cut. The IDE00000 and foo rows
            // yield no call.
            string path = Write("adpmap-17-Instruments.csv", Header +
                "IDE00000,index six,x\n" +
                "IDE00001,Value  ,x\n" +
                "ENG00412,Light, 3 ,%\n" +
                "foo,bar,baz\n" +
                "MAS00007,7,y\n");

            Assert.Equal(0, Run(path));

            // The script lands in the test binaries folder, named after the input plus ".vsf".
            VCDScripterFile vsf = VCDScripterFile.XmlToObject(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "adpmap-17-Instruments.csv.vsf")));
            string[] lines = vsf.ScriptContent.Text.Split("\r\n");
            Assert.Equal("StartVCDS()", lines[0]);
            Assert.Equal("OpenUnit(\"17\")", lines[1]);
            Assert.Equal(new[]
            {
                "BatchChangeAdpChannel(\"IDE00001\",\"Value\")",
                "BatchChangeAdpChannel(\"ENG00412\",\"Light, 3\")",
                "BatchChangeAdpChannel(\"MAS00007\",\"7\")",
            }, lines.Where(l => l.StartsWith("BatchChangeAdpChannel")));
            // The split leaves an empty last element, so the text ends with CRLF.
            Assert.Equal("", lines.Last());
            Assert.Equal("AdpmapToVCDScript", vsf.Author);
            Assert.Equal("Created by AdpmapToVCDscript for file adpmap-17-Instruments.csv", vsf.Comment);
        }

        [Fact]
        public void RefusesWhatIsNoAdpmap()
        {
            // No arguments returns 0, a missing file returns 1, and a name with text before
            // "adpmap-" returns 1.
            Assert.Equal(0, Run());
            Assert.Equal(1, Run("comfort.csv"));
            Assert.Equal(1, Run(Write("my-adpmap-17.csv", Header + "IDE00001,a,b\n")));
            string vsf = Path.Combine(AppContext.BaseDirectory, "adpmap-18-Refused.csv.vsf");
            // The bodies have five header lines, a blank third line and a fourth line without ";".
            // Each is refused and writes no .vsf.
            foreach (string content in new[] { ";1\n;2\n;3\n;4\n;5\n", ";1\n;2\n\n;4\n;5\n;6\nIDE00001,a,b\n", ";1\n;2\n;3\nx\n;5\n;6\nIDE00001,a,b\n" })
            {
                string path = Write("adpmap-18-Refused.csv", content);
                Assert.Equal(1, Run(path));
                Assert.False(File.Exists(vsf));
            }
        }

        [Fact]
        public void ReadsAVsfWhoseScriptContentIsNotLast()
        {
            // The elements after ScriptContent must still be read, so parsing cannot stop at
            // ScriptContent.
            VCDScripterFile vsf = VCDScripterFile.XmlToObject("<VCDScripterFile><ScriptContent><![CDATA[StartVCDS()\r\nOpenUnit(\"17\")]]></ScriptContent><Author>me</Author><DateTime>1</DateTime><Comment>c</Comment><Hash>h</Hash></VCDScripterFile>");

            Assert.Equal("StartVCDS()\r\nOpenUnit(\"17\")", vsf.ScriptContent.Text);
            Assert.Equal(new[] { "me", "1", "c", "h" }, new[] { vsf.Author, vsf.DateTime, vsf.Comment, vsf.Hash });
        }
    }
}
