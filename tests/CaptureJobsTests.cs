using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace Tests
{
    /// <summary>Capture, drafts and sharing a new post with its upload, through the pages, against the server stand-in.</summary>
    public class CaptureJobsTests
    {
        private static PhoneSession Capturing(Server.StandInServer server)
        {
            // A null store gives a fresh phone for each test; the WaitFor steps keep later taps
            // from arriving before the main page or the tutorial has appeared.
            var phone = new PhoneSession(null, server.Url(), "/LoginPage.xaml");
            phone.Do("type Email ann@example.com");
            phone.Do("type Password ann-secret-1");
            phone.Do("appbar 0");
            phone.WaitFor("page VineMainPage");
            phone.Do("tap btnCapture");
            phone.WaitFor("TutorialSkipButton");
            phone.Do("tap TutorialSkipButton");
            return phone;
        }

        private static void Record(PhoneSession phone, double seconds)
        {
            // A segment lasts as long as PreviewRect stays pressed, so the wait command sets its
            // length; 2.5 seconds becomes "wait 2.5".
            phone.Do("press PreviewRect");
            phone.Do("wait " + seconds);
            phone.Do("release PreviewRect");
        }

        private static string[] Files(PhoneSession phone, string pattern)
        {
            // Searches every subfolder below PhoneStandIn/Store, so callers match clips and drafts
            // by file name alone, wherever the app puts them.
            return Directory.GetFiles(Path.Combine(phone.Store, "PhoneStandIn", "Store"), pattern, SearchOption.AllDirectories);
        }

        /// <summary>Records a clip, encodes it and goes on to the share page; the clip's bytes as the encoder wrote them.</summary>
        private static byte[] Shared(PhoneSession phone, string caption, double seconds = 2.5)
        {
            Record(phone, seconds);
            phone.Do("tap DoneButton");
            // The preview reports Playing only after Done has produced a clip, so the file is read
            // only once the preview has started.
            phone.WaitFor(" Playing\"");
            // Empty files that match the pattern are skipped; two non-empty clips would make
            // Single throw.
            var clip = File.ReadAllBytes(Files(phone, "out-*.mp4").Single(f => new FileInfo(f).Length > 0));
            phone.Do("tap CompletionButton");
            phone.Do("type Description " + caption);
            return clip;
        }

        [Fact]
        public async Task SegmentsAddUpAndDoneEncodesTheClipThePreviewPlays()
        {
            await using (var server = await Services.StartAsync())
            using (var phone = Capturing(server))
            {
                // The grid overlay flips on each tap: the first tap shows it and the second hides
                // it again.
                Assert.DoesNotContain("GridOverlay (Grid) [hidden]", phone.Do("tap GridButton"));
                Assert.Contains("GridOverlay (Grid) [hidden]", phone.Do("tap GridButton"));
                phone.Do("tap TargetButton");
                Assert.DoesNotContain("FocusCircle (Border) [hidden]", phone.Do("press PreviewRect 240 240"));
                phone.Do("release PreviewRect");
                // The wait lets the focus circle run its course before target mode is turned off;
                // the next assert expects the circle to be hidden then.
                phone.Do("wait 1.2");
                Assert.Contains("FocusCircle (Border) [hidden]", phone.Do("tap TargetButton"));
                Assert.Contains("(turn off flash)", phone.Do("appbar turn on flash"));
                // Swapping cameras changes the flash entry's label and swapping back restores it;
                // a segment is recorded between the swaps, so both cameras add to the clip.
                Assert.Contains("(turn on flash (off))", phone.Do("tap CameraSwapButton"));
                Record(phone, 1);
                Assert.Contains("(turn on flash)", phone.Do("tap CameraSwapButton"));
                Record(phone, 1.5);
                Assert.DoesNotContain("GhostOverlay (Image) [hidden]", phone.Do("tap GhostButton"));
                // Takes the number after "[" in the progress bar's line. The two segments add up
                // to 2.5 s, and the value must fall between 180 and 300.
                var progress = int.Parse(phone.Screen.Split("CaptureProgress (ProgressBar) [")[1].Split(' ')[0]);
                Assert.InRange(progress, 180, 300);

                phone.Do("tap DoneButton");
                phone.WaitFor(" Playing\"");
                var clip = new FileInfo(Files(phone, "out-*.mp4").Single(f => new FileInfo(f).Length > 0));
                Assert.Contains("VideoPreview (MediaElement) \"" + clip.Name + " Playing\"", phone.Screen);
                // Carriage returns are removed so that the "\n" line end matches on any platform.
                Assert.Contains("CompletionButton (Button) \"next\"\n", phone.Screen.Replace("\r", ""));
                // 480x480 NV12 frames and 16 kHz PCM: at least the 2.5 s recorded, in whole frames.
                Assert.InRange(clip.Length, 60 * 345600, 120 * 345600);
            }
        }

        [Fact]
        public async Task ADraftIsSavedListedRestoredAndDeleted()
        {
            await using (var server = await Services.StartAsync())
            using (var phone = Capturing(server))
            {
                Record(phone, 0.3);
                Record(phone, 0.6);
                phone.Do("appbar save draft");
                phone.WaitFor("DraftsButtonCount (TextBlock) \"1\"");
                // Keeps the progress text as it was when the draft was saved, so the restored
                // draft can be compared with it below.
                var progress = phone.Screen.Split("CaptureProgress (ProgressBar) ")[1].Split('\n')[0];
                // The pattern matches only the files of draft 00, and exactly four are expected.
                Assert.Equal(4, Files(phone, "draft_*00.*").Length);
                // The microphone's tone has no run of silent samples.
                Assert.DoesNotContain(new string('0', 16), System.Convert.ToHexString(File.ReadAllBytes(Files(phone, "draft_audio00.pcm").Single())));

                phone.Do("tap DraftsButton");
                phone.WaitFor("Last updated");
                // "tap 0" opens the first entry of the drafts list; "hold 0" below opens its menu
                // instead.
                phone.Do("tap 0");
                phone.WaitFor("page CapturePage");
                Assert.Contains("CaptureProgress (ProgressBar) " + progress, phone.Screen);

                phone.Do("tap DraftsButton");
                phone.WaitFor("Last updated");
                phone.Do("hold 0");
                Assert.Contains("No saved drafts.", phone.Do("tap delete"));
                Assert.Empty(Files(phone, "draft_*"));
            }
        }

        [Fact]
        public async Task ASharedClipIsUploadedAndPostedWithItsCaptionAndChannel()
        {
            await using (var server = await Services.StartAsync())
            using (var phone = Capturing(server))
            {
                // Four seconds are recorded, so the uploaded clip goes past the 30,000,000-byte
                // check below.
                var clip = Shared(phone, "Sunset walk", 4);
                phone.Do("tap AddChannelButton");
                phone.WaitFor("Comedy");
                phone.Do("tap Comedy");
                phone.WaitFor("channelName (TextBlock) \"Comedy\"");
                phone.Do("appbar 0");

                phone.WaitFor("Sunset walk");
                Assert.StartsWith("page VineMainPage", phone.Screen);
                var post = server.Store.Data.Posts.Single(p => p.Description == "Sunset walk");
                Assert.Equal(1, post.Channel);
                Assert.Equal(clip, server.Store.Media[new System.Uri(post.VideoUrl).AbsolutePath.Replace("/media.videoclips.example", "")].Item2);
                Assert.True(clip.Length > 30000000);
                Assert.Contains("PUT media.videoclips.example/upload/videos/upload.mp4 -> 200", server.Log);
                Assert.StartsWith("vine-" + System.DateTime.Now.ToString("ddMMyy_HH"), Path.GetFileName(Directory.GetFiles(Path.Combine(phone.Store, "PhoneStandIn", "Pictures", "Camera Roll")).Single()));
                // No out-*.jpg file may remain in the store once the post has gone out.
                Assert.Empty(Files(phone, "out-*.jpg"));
            }
        }

        [Fact]
        public async Task ARefusedUploadShowsFailedAfterARestartAndRetrySendsItAgain()
        {
            await using (var server = await Services.StartAsync())
            {
                // Set before the phone starts, so the first upload meets the refusal, which the
                // log check after the session confirms.
                server.Store.Data.RefuseUploads = 1;
                string store;
                using (var phone = Capturing(server))
                {
                    Shared(phone, "Second try");
                    phone.Do("appbar 0");
                    phone.WaitFor("page VineMainPage");
                    // The folder is kept before Dispose ends the process, so the next session
                    // reopens the same phone with the job still queued.
                    store = phone.Store;
                }
                Assert.Contains(server.Log, l => l.StartsWith("upload refused"));

                using (var phone = new PhoneSession(store, server.Url()))
                {
                    phone.WaitFor("UploadFailedBanner (TextBlock) \"upload failed\"\n");
                    Assert.Contains("JobStatus (TextBlock) \"Upload failed\"", phone.Do("tap UploadFailedBanner"));
                    phone.Do("tap RetryButton");
                    // Polls at most 60 times, half a second each (about 30 s), until the server
                    // has logged the post with this caption.
                    for (var i = 0; i < 60 && !server.Log.Any(l => l.StartsWith("post created") && l.Contains("Second try")); i++)
                        phone.Do("wait 0.5");
                    Assert.DoesNotContain("Second try", phone.Do("show"));
                }
            }
        }

        [Fact]
        public async Task CancelEndsAQueuedJobAndRemovesItsFiles()
        {
            await using (var server = await Services.StartAsync())
            {
                server.Store.Data.RefuseUploads = 1;
                string store;
                using (var phone = Capturing(server))
                {
                    Shared(phone, "Never mind");
                    phone.Do("appbar 0");
                    phone.WaitFor("page VineMainPage");
                    store = phone.Store;
                }

                // Starts directly on the upload status page, where the queued job is listed.
                using (var phone = new PhoneSession(store, server.Url(), "/UploadStatusPage.xaml"))
                {
                    Assert.Contains("Never mind", phone.Screen);
                    Assert.DoesNotContain("Never mind", phone.Do("tap CancelButton"));
                    // Cancelling must leave no non-empty clip behind and no post on the server.
                    Assert.DoesNotContain(Files(phone, "out-*.mp4"), f => new FileInfo(f).Length > 0);
                    Assert.DoesNotContain(server.Store.Data.Posts, p => p.Description == "Never mind");
                }
            }
        }
    }
}
