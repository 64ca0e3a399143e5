/*
 * Feeds raw Thrift-JSON workspace messages into the singleton data channel and waits for the
 * matching event text to confirm each message is parsed into the right typed event.
 */
using System.Text;
using Photon.DataChannel.Messages;
using WorkSpacesClient.Windows.InSession.DataChannel;
using Xunit;

namespace WorkSpacesClient.Tests.DcvStreaming
{
    public class DcvDataChannelTests
    {
        [Theory]
        [InlineData(@"{""1"":{""i32"":1},""2"":{""rec"":{""1"":{""i32"":2}}}}", "session scripts: Executing")]
        [InlineData(@"{""1"":{""i32"":2},""3"":{""rec"":{""1"":{""i32"":3}}}}", "user profile: Completedhavingerrors")]
        public async Task WorkspaceMessagesInThriftJsonRaiseTheirEvents(string json, string expected)
        {
            // GetInstance gives a shared instance, so the handlers are removed in finally to keep
            // them out of other tests.
            var channel = WorkSpacesWindowsDataChannel.GetInstance();
            // RunContinuationsAsynchronously keeps the awaiting test from resuming on the
            // delivering thread inside the event.
            var received = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
            // Both handlers feed one source; the first event wins and later TrySetResult calls are
            // ignored.
            Action<NotifyLifecycleHookStatusMessage> onHook = m => received.TrySetResult("session scripts: " + m.HookStatus);
            Action<NotifyUserProfileLoadStatusMessage> onProfile = m => received.TrySetResult("user profile: " + m.UserProfileLoadStatus);
            channel.NotifyLifeCycleHookStatusReceived += onHook;
            channel.NotifyUserProfileLoadStatusReceived += onProfile;
            try
            {
                channel.DataChannel.Open();
                channel.DataChannel.Deliver(Encoding.UTF8.GetBytes(json));

                // The timeout turns a never-raised event into a failure rather than a hang.
                Assert.Equal(expected, await received.Task.WaitAsync(TimeSpan.FromSeconds(10)));
            }
            finally
            {
                channel.NotifyLifeCycleHookStatusReceived -= onHook;
                channel.NotifyUserProfileLoadStatusReceived -= onProfile;
            }
        }
    }
}
