using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using StandIn;
using Xunit;

namespace IVE.Tests
{
    public class WindowsApiAndFfmpegTests
    {
        // A question box shows its caption and text and gives back the answer the user chose; with no
        // answer given, the box's first button (Yes) is taken.
        [Fact]
        public void RequestShowsItsBoxAndReturnsTheAnswer()
        {
            var output = new StringWriter();
            var previous = Host.Out;
            Host.Out = output;
            try
            {
                Host.Execute("answer no");
                var first = WindowsMessageBox.Request("Vuoi rimuovere il carousel C1 dalla scena Studio?", "Richiesta");
                var second = WindowsMessageBox.Request("Vuoi sovrascriverlo?");

                Assert.Equal(DialogResult.No, first);
                Assert.Equal(DialogResult.Yes, second);
                Assert.Equal(new[]
                {
                    "MessageBox: Richiesta", "Vuoi rimuovere il carousel C1 dalla scena Studio?",
                    "MessageBox: Richiesta", "Vuoi sovrascriverlo?",
                }, Lines(output));
            }
            finally
            {
                Host.Out = previous;
            }
        }

        static string[] Lines(StringWriter output)
            => output.ToString().Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries).Select(l => l.TrimEnd('\r')).ToArray();
    }
}
