/*
 * Exercises the library's standalone parts. It checks XmlConfiguration saving and reloading typed
 * values, FileLogger lines and observers, and JobsManager pausing, resuming and killing jobs. It
 * also covers NetworkPacketSequencer cutting a byte stream into packets by a length field,
 * Assertion, and the ty* value wrappers. Each test builds its own objects, with files in folders
 * from TestSupport.NewFolder, and the constructor calls TestSupport.Init before every test. The
 * nested classes are test doubles: Collector records observed log lines, WaitingJob blocks on its
 * reset event, and Observer records manager notices under a lock.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using CoreFrameworkLibrary;
using CoreFrameworkLibrary.Interfaces;
using CoreFrameworkLibrary.Networking;
using Xunit;

namespace Tests
{
    public class LibraryTests
    {
        public LibraryTests() { TestSupport.Init(); }

        [Fact]
        public void SettingsRoundTripThroughASavedFileInANewFolder()
        {
            // A path with no backslash, in a folder that does not exist yet.
            string FileName = Path.Combine(TestSupport.NewFolder(), "sub", "settings.xml");
            // Nothing exists at this path yet; Save has to create the missing "sub" folder.
            XmlConfiguration Config = new XmlConfiguration(FileName);
            Config.WriteString("App", "Name", "chat");
            Config.WriteInt("App", "Port", 30609);
            // 1L << 40 is 1099511627776, beyond int, so only the Int64 path can hold it.
            Config.WriteInt64("App", "Big", 1L << 40);
            Config.WriteBoolean("App", "On", true);
            Config.WriteDouble("App", "Ratio", 0.25);
            Config.Save();

            XmlConfiguration Loaded = new XmlConfiguration(FileName);
            Assert.Equal("chat", Loaded.ReadString("App", "Name"));
            Assert.Equal(30609, Loaded.ReadInt("App", "Port"));
            Assert.Equal(1L << 40, Loaded.ReadInt64("App", "Big"));
            Assert.True(Loaded.ReadBoolean("App", "On"));
            Assert.Equal(0.25, Loaded.ReadDouble("App", "Ratio"));
            // The generic reader returns the same value as ReadInt for the saved port.
            Assert.Equal(30609, Loaded.ReadValue<int>("App", "Port"));
            // A missing key and a missing section both fall back to the default given as the last
            // argument.
            Assert.Equal("none", Loaded.ReadString("App", "Missing", "none"));
            Assert.Equal(-1, Loaded.ReadInt("Other", "Port", -1));

            // A file edited by hand, with a comment under the root.
            File.WriteAllText(FileName, "<Config><!-- chat --><App><Port>1</Port></App></Config>");
            // The comment node under the root is skipped when the section is looked up.
            Assert.Equal(1, new XmlConfiguration(FileName).ReadInt("App", "Port"));
        }

        private class Collector : IObserver<string>
        {
            public List<string> Lines = new List<string>();
            public void OnNext(string value) { Lines.Add(value); }
            public void OnError(Exception error) { }
            public void OnCompleted() { }
        }

        [Fact]
        public void FileLogWritesTwentyFourHourStampedLinesAndTellsObservers()
        {
            string FileName = Path.Combine(TestSupport.NewFolder(), "log.txt");
            FileLogger Log = new FileLogger(null, FileName);
            Collector Observer = new Collector();
            IDisposable Subscription = Log.Subscribe(Observer);
            DateTime Before = DateTime.Now;
            // The {0} placeholder is filled from the argument array. Observers get the formatted
            // text without the stamp.
            Log.WriteLog("user {0} joined", new object[] { "alice" }, LogType.Info);
            Subscription.Dispose();
            // Written after the subscription is disposed, so only the file sees this line.
            Log.WriteLog("not observed");

            Assert.Equal(new[] { "user alice joined" }, Observer.Lines);
            string[] Lines = File.ReadAllLines(FileName);
            // Two writes leave three lines, with the first message on the second line, after its
            // stamp and " : ".
            Assert.Equal(3, Lines.Length);
            Assert.EndsWith(" : user alice joined", Lines[1]);
            // The stamp is read back on a 24-hour clock.
            TimeSpan Stamp = TimeSpan.Parse(Lines[1].Substring(0, 8));
            // Allows five seconds of drift. 86395 is 86400 - 5, so a write started within five
            // seconds of midnight, where the clock wraps, is not judged.
            Assert.True(Math.Abs((Stamp - Before.TimeOfDay).TotalSeconds) < 5 || Before.TimeOfDay.TotalSeconds > 86395);
        }

        private class WaitingJob : Job
        {
            public override string Description => "waits on its reset event";
            public override void ExecuteJob(out int ErrorCode)
            {
                ErrorCode = 0;
                // Blocks until something sets the job's reset event, so the job's end is
                // controlled by the test.
                ResetEvent.WaitOne();
            }
        }

        private class Observer : IJobManagerObserver
        {
            public List<string> Events = new List<string>();
            /// <summary>
            /// Locked because the test reads the list while the manager may still be adding to it.
            /// </summary>
            public void NotifyJobCreation(IJob Job) { lock (Events) Events.Add("created"); }
            public void NotifyJobCompletion(IJob Job) { lock (Events) Events.Add("completed"); }
        }

        [Fact]
        public void JobsRunOnTheirOwnThreadsPauseResumeAndKill()
        {
            JobsManager Manager = new JobsManager(null);
            Observer Watcher = new Observer();
            WaitingJob Job = new WaitingJob();
            // The first job added is reachable both by its id and at index 0.
            IJobManagerItem Item = Manager.AddJob(Job, Watcher);

            Assert.Same(Item, Manager.FindJob(Job.JobId));
            Assert.Same(Item, Manager[0]);
            // The constructor has started the thread, so starting it again does nothing.
            Item.StartJob();
            // The reset event starts unset and a pause keeps it so: the job waits until resumed.
            Item.PauseJob();
            // A 300 ms wait times out, proving the paused job is still running.
            Assert.False(Job.WaitOnJob(300));
            Assert.True(Job.Active);
            Item.ResumeJob();
            // Resume sets the event, so the job returns and the wait succeeds.
            Assert.True(Job.WaitOnJob(5000));
            Assert.False(Job.Active);
            // The completion notice may land after WaitOnJob returns, so the count is polled.
            Assert.True(TestSupport.WaitFor(() => Watcher.Events.Count == 2));
            Assert.Equal(new[] { "created", "completed" }, Watcher.Events);

            WaitingJob Killed = new WaitingJob();
            // Added through the overload with a flag and no observer; the 200 ms timeout shows it
            // is blocked.
            IJobManagerItem Third = Manager.AddJob(Killed, true, null);
            Assert.Same(Third, Manager.FindJob(Killed.JobId));
            Assert.False(Killed.WaitOnJob(200));
            // KillJob ends the job although its reset event is never set.
            Assert.True(Third.KillJob());
            Assert.True(Killed.WaitOnJob(5000));
            Assert.False(Killed.Active);
            // An unknown id throws instead of returning null.
            Assert.Throws<KeyNotFoundException>(() => Manager.FindJob(ulong.MaxValue));
        }

        private static NetworkPacketSequencer Sequencer(uint FieldSize, uint Position, bool Swap, uint Header)
        {
            NetworkPacketSequencer S = new NetworkPacketSequencer();
            // All sequencers here get a 64-byte buffer;
            // SequencerRefusesBadLengthsAndOversizedChunks depends on that size.
            S.SetBufferSize(64);
            S.SetLengthField(FieldSize, Position, Swap, Header);
            return S;
        }

        /// <summary>
        /// Each row is one packet. With field 1 and header 1, {3,9,9,9} is 1 + 3 bytes. {2,0,...}
        /// is little-endian 2 and {0,2,...} the swapped big-endian 2. {0,0,0,1,5} is 4 + 1 bytes.
        /// The text "0003" means 3 bytes after four characters, 7 in all.
        /// </summary>
        [Theory]
        [InlineData(1u, false, new byte[] { 3, 9, 9, 9 }, 1u)]
        [InlineData(2u, false, new byte[] { 2, 0, 7, 7 }, 2u)]
        [InlineData(2u, true, new byte[] { 0, 2, 7, 7 }, 2u)]
        [InlineData(4u, true, new byte[] { 0, 0, 0, 1, 5 }, 4u)]
        [InlineData(5u, false, new byte[] { (byte)'0', (byte)'0', (byte)'0', (byte)'3', 6, 6, 6 }, 4u)]
        public void SequencerCutsPacketsByTheirLengthField(uint FieldSize, bool Swap, byte[] Packet, uint Header)
        {
            // The field counts the bytes after the header; size 5 is a decimal text of Header characters.
            NetworkPacketSequencer S = Sequencer(FieldSize, 0, Swap, Header);
            // Two copies back to back, so the second packet starts right after the first one's
            // end.
            byte[] Stream = new byte[Packet.Length * 2];
            Packet.CopyTo(Stream, 0);
            Packet.CopyTo(Stream, Packet.Length);
            // The first packet arrives split in two, the second with the end of the first.
            S.ProcessPacket(Stream, 1);
            Assert.False(S.IsValidPacket);
            byte[] Rest = new byte[Stream.Length - 1];
            Array.Copy(Stream, 1, Rest, 0, Rest.Length);
            S.ProcessPacket(Rest, (uint)Rest.Length);

            uint Size;
            // GetValidPacket gives the whole packet, header included, and its size. It yields the
            // second copy next, then null once none is left.
            Assert.Equal(Packet, S.GetValidPacket(out Size));
            Assert.Equal((uint)Packet.Length, Size);
            Assert.Equal(Packet, S.GetValidPacket(out Size));
            Assert.Null(S.GetValidPacket(out Size));
        }

        [Fact]
        public void SequencerRefusesBadLengthsAndOversizedChunks()
        {
            NetworkPacketSequencer S = Sequencer(4, 0, false, 0);
            // A length larger than the buffer is dropped with the buffered data.
            S.ProcessPacket(new byte[] { 255, 255, 0, 0, 1 }, 5);
            Assert.False(S.IsValidPacket);
            // A chunk as large as the whole 64-byte buffer is refused outright.
            Assert.Throws<NotSupportedException>(() => S.ProcessPacket(new byte[64], 64));
            // The sequencer still takes a small chunk after the refusal, and with that byte
            // buffered the resize below is refused.
            S.ProcessPacket(new byte[] { 1 }, 1);
            Assert.Throws<NotSupportedException>(() => S.SetBufferSize(10));
            // A length field of size 0 trips an assertion when a packet is asked for.
            Assert.Throws<AssertionFailed>(() => Sequencer(0, 0, false, 0).GetValidPacket(out uint Size));

            // A length text that is not a number drops the buffered data, and the next packet is read.
            NetworkPacketSequencer Text = Sequencer(5, 0, false, 3);
            // "0x1" is not a decimal number, so these four bytes are thrown away.
            Text.ProcessPacket(Encoding.ASCII.GetBytes("0x1y"), 4);
            Assert.False(Text.IsValidPacket);
            // The length text is read once its Header characters are in, also below five bytes.
            Text.ProcessPacket(Encoding.ASCII.GetBytes("001z"), 4);
            // "001" asks for one byte after the three header characters, so "001z" is a full
            // 4-byte packet.
            Assert.Equal("001z", Encoding.ASCII.GetString(Text.GetValidPacket(out uint TextSize)));

            // Data buffered past the buffer's size is kept: a packet of 60 bytes, then one of 30 in
            // a chunk with the first one's end.
            NetworkPacketSequencer Large = Sequencer(1, 0, false, 1);
            byte[] Stream = new byte[90];
            // 59 after the 1-byte header gives a 60-byte packet. Byte 60 holds 29, a 30-byte
            // packet covering bytes 60 to 89.
            Stream[0] = 59;
            Stream[60] = 29;
            Large.ProcessPacket(Stream, 40);
            // The 50-byte chunk ends the first packet with 20 bytes and holds all 30 of the
            // second; 90 bytes in all pass through a 64-byte buffer.
            Large.ProcessPacket(Stream.Skip(40).ToArray(), 50);
            Assert.Equal(60u, (uint)Large.GetValidPacket(out uint LargeSize).Length);
            Assert.Equal(Stream.Skip(60).ToArray(), Large.GetValidPacket(out LargeSize));
        }

        [Fact]
        public void AssertionChecksAndReports()
        {
            Assert.True(Assertion.Check(true));
            // The message given to Check becomes the exception's message.
            Assert.Equal("broken", Assert.Throws<AssertionFailed>(() => Assertion.Check(false, "broken")).Message);
            Assert.Throws<AssertionFailed>(() => Assertion.Check((object)null, "null"));
            Assert.False(Assertion.Assigned(null));
            // With the throw flag set, Assigned reports a fixed message instead of returning
            // false.
            Assert.Equal("Object is not assigned", Assert.Throws<AssertionFailed>(() => Assertion.Assigned(null, true)).Message);
        }

        [Fact]
        public void ValueTypesConvertBothWays()
        {
            // An implicit conversion parses the decimal text into the 64-bit wrapper.
            tys64Int Parsed = "1234567890123";
            Assert.Equal(1234567890123L, (long)Parsed);
            tyBoolean Flag = true;
            Assert.True(Flag);
            Assert.Equal("True", Flag.ToString());
            tyus32Int Large = uint.MaxValue;
            Assert.Equal(uint.MaxValue, (uint)Large);
            // uint.MaxValue does not fit an int, and the conversion throws instead of wrapping.
            Assert.Throws<OverflowException>(() => { int I = Large; });
            tyByte B = (byte)200;
            Assert.Equal("200", B.ToString());
        }
    }
}
