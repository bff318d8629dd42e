/*
 * Tests the shared utilities: the rolling file logger, persisted configuration, sorting of
 * discovery rows, address formatting, string and byte splitting, XML serialization, error
 * descriptions, a list that can change while it is enumerated, and file loading. The logger,
 * config and serializer tests each use a fresh temporary folder named with a GUID, so test runs do
 * not see each other's files. The config test sets the storage root before calling GetInstance and
 * then checks what Refresh reads back from disk.
 */
using System;
using System.Collections.Generic;
using System.IO;
using TelviTec.FusionView.Utilities;
using Xunit;

namespace FusionView.Tests.Utilities
{
    public class UtilitiesTests
    {
        /// <summary>
        /// Creates a new, empty folder under the system temp path, unique to each call because of
        /// the GUID.
        /// </summary>
        private static string tempFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "fvtest" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        [Fact]
        public void LoggerNumbersItsFilesRollsWhenFullAndWrapsAtTheMaximum()
        {
            string folder = tempFolder();
            SpecializedLogger log = new SpecializedLogger(folder, "Incident.log", 2, 1);
            // A check interval of 0 lets the roll show up on the very next write after the size
            // limit is passed.
            log.CheckSizeInterval = 0;
            string line = new string('x', 600);
            try
            {
                // With the base name Incident.log, the first file gets the number 1.
                Assert.Equal(Path.Combine(folder, "Incident1.log"), log.FullLogFileName);
                log.Write(line);
                log.Write(line);
                // Two 600-character lines, 1200 characters in all, are already in the file, yet
                // the name has not changed; the next write detects the size and goes to the new
                // file.
                Assert.Equal(Path.Combine(folder, "Incident1.log"), log.FullLogFileName);
                log.Write("past 1 KB");
                Assert.Equal(Path.Combine(folder, "Incident2.log"), log.FullLogFileName);
                log.Write(line);
                log.Write(line);
                log.Write("past 1 KB again");
                // With two files allowed, rolling past Incident2 wraps back to Incident1.
                Assert.Equal(Path.Combine(folder, "Incident1.log"), log.FullLogFileName);
            }
            finally
            {
                // The log is stopped before its file is read back below.
                log.StopLog();
                File.Delete(folder + "\\Incident.dat");
            }
            string wrapped = File.ReadAllText(Path.Combine(folder, "Incident1.log"));
            // The reused file starts over with a CONTINUATION marker and then holds the line that
            // was written when the file wrapped.
            Assert.StartsWith("CONTINUATION", wrapped);
            Assert.Contains("past 1 KB again", wrapped);
        }

        [Fact]
        public void ConfigReadsBackWhatItPersisted()
        {
            Config.AppStorageRootFolder = tempFolder();
            Config config = Config.GetInstance();
            config.LivePopupMinimumTime = 25;
            config.AlarmSoundPreferences = new List<AlarmSoundPreference> { new AlarmSoundPreference(3, "a.wav") { Enabled = true } };
            Config.Persist();

            // These changes are not persisted, so Refresh must bring back 25 and the sound entry
            // from the file.
            config.LivePopupMinimumTime = 1;
            config.AlarmSoundPreferences = null;
            config.Refresh();

            Assert.Equal(25, config.LivePopupMinimumTime);
            Assert.Equal("a.wav", config.AlarmSoundPreferences[0].SoundFile);
            Assert.True(config.AlarmSoundPreferences[0].Enabled);
            // The preferences file must exist in the config folder after Persist.
            Assert.True(File.Exists(Path.Combine(config.GetConfigFolder(), Config.PREFERENCES_FILE)));
        }

        [Fact]
        public void DiscoveryRowsSortByNumericIpAndMacsFormatOnce()
        {
            List<IpMacData> rows = new List<IpMacData> { new IpMacData { Ip = "10.0.0.10" }, new IpMacData { Ip = "10.0.0.9" } };
            rows.Sort();
            Assert.Equal("10.0.0.9", rows[0].Ip);
            // Equality compares only the IP, so the differing Mac is ignored.
            Assert.True(rows[0].Equals(new IpMacData { Ip = "10.0.0.9", Mac = "other" }));

            Assert.Equal("00-11-22-AA-BB-CC", Util.FormatMac("001122AABBCC"));
            // FormatMac leaves an address that already has dashes as it is, so formatting twice
            // gives the same result.
            Assert.Equal("00-11-22-AA-BB-CC", Util.FormatMac("00-11-22-AA-BB-CC"));
            // Spaces are trimmed and leading zeros are dropped from each part.
            Assert.Equal("10.0.0.2", Util.NormalizeIpAddress(" 010.000.000.002 "));
            // Reendian reverses the four bytes of a 32-bit value.
            Assert.Equal(0x44332211u, Util.Reendian(0x11223344u));
        }

        [Fact]
        public void RipSplitsAtSeparatorsAsUriAndFileNameParsingExpect()
        {
            string uri = "http://cam.example:8080/PSIA/System";
            // Rip returns the text before the separator and leaves the rest in the ref string;
            // here it drops "http:" and leaves "cam.example:8080/PSIA/System".
            Util.Rip(ref uri, "//");
            // Host becomes "cam.example:8080" and uri becomes "PSIA/System".
            string host = Util.Rip(ref uri, "/");
            Assert.Equal("8080", Util.RipTailIfAny(ref host, ":"));
            Assert.Equal("cam.example", host);
            Assert.Equal("PSIA/System", uri);

            string noPort = "cam";
            // Without the separator, RipTailIfAny returns an empty string and leaves the input as
            // it is.
            Assert.Equal("", Util.RipTailIfAny(ref noPort, ":"));
            Assert.Equal("cam", noPort);

            string clip = "cam_2024_preview.xml";
            // RipTail splits at the last separator: it returns "preview.xml" and leaves
            // "cam_2024".
            Assert.Equal("preview.xml", Util.RipTail(ref clip, "_"));
            Assert.Equal("cam_2024", clip);

            string rest = "no separator";
            // Rip without a match returns the whole string and empties the ref argument.
            Assert.Equal("no separator", Util.Rip(ref rest, ","));
            Assert.Equal("", rest);
        }

        [Fact]
        public void SplitByteArrayKeepsTheUnfinishedLine()
        {
            byte[] remains;
            // Complete lines come back without the separator, and the bytes after the last
            // separator come back as remains.
            List<byte[]> lines = Util.SplitByteArray(Util.GetBytes("a\nbc\nd"), new byte[] { (byte)'\n' }, out remains);
            Assert.Equal(2, lines.Count);
            Assert.True(Util.ByteArraysAreEqual(Util.GetBytes("bc"), lines[1]));
            Assert.Equal("d", Util.Utf8BytesToString(remains));

            Util.SplitByteArray(Util.GetBytes("a\n"), new byte[] { (byte)'\n' }, out remains);
            // When the input ends on a separator, remains is null rather than an empty array.
            Assert.Null(remains);
        }

        [Fact]
        public void XmlHelpersRoundTripAndGiveNullForBadXml()
        {
            List<string> list = new List<string> { "one", "two" };
            string xml = Util.SerializeObjectToXmlString(list);
            Assert.Equal(list, (List<string>)Util.DeserializeObjectFromXmlString(xml, typeof(List<string>)));
            // With false as the third argument, a truncated document yields null rather than an
            // exception.
            Assert.Null(Util.DeserializeObjectFromXmlString("<ArrayOfString><str", typeof(List<string>), false));
        }

        [Fact]
        public void ErrorDescriptionIsFormattedAndCarriesTheInnerError()
        {
            CyvitixError inner = new CyvitixError("Server said no");
            CyvitixError error = new CyvitixError("Camera {0} failed", "Lobby");
            // ErrorDescription fills in the format arguments. FullErrorDescription adds the inner
            // error after CRLF, and the exception message uses the full form.
            error.SetInnerError(inner);
            Assert.Equal("Camera Lobby failed", error.ErrorDescription);
            Assert.Equal("Camera Lobby failed\r\nServer said no", error.FullErrorDescription);
            Assert.Equal("Camera Lobby failed\r\nServer said no", new CyvitixException(error).Message);
        }

        [Fact]
        public void ThreadSafeListCanChangeWhileWalked()
        {
            ThreadSafeList<int> list = new ThreadSafeList<int>();
            list.Add(1);
            list.Add(2);
            // Removing items inside the foreach must not throw, and the list must end up empty.
            foreach (int i in list)
                list.Remove(i);
            Assert.Equal(0, list.Count);
        }

        [Fact]
        public void MissingFileReadsAsEmptyText()
        {
            string missing = Path.Combine(Path.GetTempPath(), "fvtest" + Guid.NewGuid().ToString("N") + ".xml");

            // A file that does not exist reads as an empty string.
            Assert.Equal("", Util.LoadTextFile(missing));
        }

        [Fact]
        public void SerializedFileMakesItsMissingFolder()
        {
            string file = Path.Combine(Path.GetTempPath(), "fvtest" + Guid.NewGuid().ToString("N"), "Config", "LiveVideoLayout.xml");
            // Neither the GUID folder nor its Config subfolder exists yet; Serialize creates both
            // before writing.
            ObjectSerializer<List<string>>.Serialize(new List<string> { "cam" }, file);

            Assert.Equal(new List<string> { "cam" }, ObjectSerializer<List<string>>.DeSerialize(file));
        }
    }
}
