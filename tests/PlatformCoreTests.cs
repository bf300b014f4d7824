/*
 * Checks three parts of the platform core: converting levels to percentages and back, mapping
 * pattern levels to PC bytes, and CommandQueueManager draining a CommandQueue on a worker thread.
 * The queue test enqueues five WaitingCommand objects and waits for every Done event. It then
 * closes the queue so the worker returns and can be joined.
 */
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
        [Theory]
        // level, 8-bit, video, percent
        [InlineData(255, true, false, 100.0)]
        [InlineData(235, true, true, 100.0)]
        [InlineData(1023, false, false, 100.0)]
        [InlineData(502, false, true, 50.0)]
        public void LevelsTurnIntoPercentagesAndBack(int level, bool is8Bit, bool video, double percent)
        {
            // Precision 6 compares the values after rounding to six decimals. The 10-bit video row
            // expects 502 to give 50.0, which matches the midpoint between 64 and 940:
            // (502-64)/(940-64) = 438/876.
            Assert.Equal(percent, Utility.GetPercentActualFromBit(level, is8Bit, video), 6);
            Assert.Equal(level, Utility.GetBitFromPercent(percent, is8Bit, video));
        }

        [Theory]
        // level, 8-bit, video, expand, PC byte
        [InlineData(16, true, true, false, 16)]
        [InlineData(16, true, true, true, 0)]
        [InlineData(240, true, true, true, 255)]
        [InlineData(128, true, false, true, 128)]
        [InlineData(1023, false, false, false, 255)]
        [InlineData(940, false, true, true, 255)]
        public void PatternLevelsBecomePCBytes(int level, bool is8Bit, bool video, bool expand, int pcByte)
        {
            // With expand set, 8-bit video 16 becomes 0, and 240, which is above 235, still comes
            // out as 255. Expand leaves the full-range 128 at 128. 10-bit levels land in byte
            // range, so 1023 and video 940 both give 255.
            Assert.Equal(pcByte, Utility.PercentToPCLevelByte(level, is8Bit, video, expand));
        }

        private class WaitingCommand : PatGenCommandBase
        {
            public readonly ManualResetEvent Done = new ManualResetEvent(false);
            public readonly int Number;
            public WaitingCommand(int number) : base(Commands.CmdGetLut) { Number = number; }
            public override void CommandComplete(ResponseCommands response)
            {
                // Done is set only after the base has stored the result, so a waiter that wakes
                // can read CommandResult.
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
                // Command 2 throws. The asserts expect the queue to still complete it with
                // EnumChartBool_Error and then go on to commands 3 and 4.
                if (number == 2) throw new InvalidOperationException("the work failed");
                command.CommandComplete(ResponseCommands.EnumChartBool_Set);
            }));
            worker.Start();

            var commands = Enumerable.Range(0, 5).Select(i => new WaitingCommand(i)).ToArray();
            foreach (var command in commands) queue.EnqueueSyncCommand(command);

            Assert.True(WaitHandle.WaitAll(commands.Select(c => (WaitHandle)c.Done).ToArray(), 5000));
            // Close lets ProcessCommands return, so Join succeeds. The order list is read only
            // after Join, once the worker can no longer add to it.
            queue.Close();
            Assert.True(worker.Join(5000));
            Assert.Equal(new[] { 0, 1, 2, 3, 4 }, order);
            Assert.Equal(0, overlapped);
            Assert.Equal(ResponseCommands.EnumChartBool_Error, commands[2].CommandResult);
            Assert.Equal(ResponseCommands.EnumChartBool_Set, commands[4].CommandResult);
        }
    }
}
