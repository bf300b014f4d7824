using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using ClientPlatform;
using WPAT.PatGen.Server;
using Xunit;

namespace CalClient.Tests
{
    public class PlatformCoreTests
    {
        [Fact]
        public void RampSurvivesToBytesAndBack()
        {
            var ramp = new RAMP();
            for (int i = 0; i < 256; i++)
            {
                ramp.Red[i] = (ushort)(i * 3);
                ramp.Green[i] = (ushort)(65535 - i);
                ramp.Blue[i] = (ushort)(i * 257);
            }

            var back = new RAMP(ramp.ToBytes());

            Assert.Equal(ramp.Red, back.Red);
            Assert.Equal(ramp.Green, back.Green);
            Assert.Equal(ramp.Blue, back.Blue);
        }

        [Theory]
        // level, 8-bit, video, percent
        [InlineData(0, true, false, 0.0)]
        [InlineData(255, true, false, 100.0)]
        [InlineData(16, true, true, 0.0)]
        [InlineData(235, true, true, 100.0)]
        [InlineData(1023, false, false, 100.0)]
        [InlineData(64, false, true, 0.0)]
        [InlineData(502, false, true, 50.0)]
        public void LevelsTurnIntoPercentagesAndBack(int level, bool is8Bit, bool video, double percent)
        {
            Assert.Equal(percent, Utility.GetPercentActualFromBit(level, is8Bit, video), 6);
            Assert.Equal(level, Utility.GetBitFromPercent(percent, is8Bit, video));
        }

        [Theory]
        // level, 8-bit, video, expand, PC byte
        [InlineData(16, true, true, false, 16)]
        [InlineData(16, true, true, true, 0)]
        [InlineData(235, true, true, true, 255)]
        [InlineData(240, true, true, true, 255)]
        [InlineData(128, true, false, true, 128)]
        [InlineData(1023, false, false, false, 255)]
        [InlineData(64, false, true, false, 16)]
        [InlineData(940, false, true, true, 255)]
        public void PatternLevelsBecomePCBytes(int level, bool is8Bit, bool video, bool expand, int pcByte)
        {
            Assert.Equal(pcByte, Utility.PercentToPCLevelByte(level, is8Bit, video, expand));
        }

        [Fact]
        public void EnumTryParseTakesTG18NamesOnly()
        {
            Assert.True(Utility.EnumTryParse("TG18_LN12_01", out DicomPatternID id));
            Assert.Equal(DicomPatternID.TG18_LN12_01, id);
            Assert.False(Utility.EnumTryParse("TG18_NONE", out id));
            Assert.False(Utility.EnumTryParse("3", out id));
        }

        private class WaitingCommand : PatGenCommandBase
        {
            public readonly ManualResetEvent Done = new ManualResetEvent(false);
            public readonly int Number;
            public WaitingCommand(int number) : base(Commands.CmdGetLut) { Number = number; }
            public override void CommandComplete(ResponseCommands response)
            {
                base.CommandComplete(response);
                Done.Set();
            }
        }

        [Fact]
        public void QueueRunsCommandsOneAtATimeInOrderAndCompletesThemAll()
        {
            var queue = new CommandQueue();
            var order = new List<int>();
            int running = 0, overlapped = 0;
            var worker = new Thread(() => CommandQueueManager.ProcessCommands(queue, command =>
            {
                if (Interlocked.Increment(ref running) > 1) overlapped++;
                Thread.Sleep(5);
                int number = ((WaitingCommand)command).Number;
                order.Add(number);
                Interlocked.Decrement(ref running);
                if (number == 2) throw new InvalidOperationException("the work failed");
                command.CommandComplete(ResponseCommands.EnumChartBool_Set);
            }));
            worker.Start();

            var commands = Enumerable.Range(0, 5).Select(i => new WaitingCommand(i)).ToArray();
            foreach (var command in commands) queue.EnqueueSyncCommand(command);

            Assert.True(WaitHandle.WaitAll(commands.Select(c => (WaitHandle)c.Done).ToArray(), 5000));
            queue.Close();
            Assert.True(worker.Join(5000));
            Assert.Equal(new[] { 0, 1, 2, 3, 4 }, order);
            Assert.Equal(0, overlapped);
            Assert.Equal(ResponseCommands.EnumChartBool_Error, commands[2].CommandResult);
            Assert.Equal(ResponseCommands.EnumChartBool_Set, commands[4].CommandResult);
        }
    }
}
