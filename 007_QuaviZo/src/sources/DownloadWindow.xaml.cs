/*
 * Downloads a list of URLs one after another into a folder as soon as the window loads, showing
 * each file name and a percentage bar, then closes itself. res becomes true only after every file
 * has finished. Any failure stops the run and closes the window with res left false; so does a
 * cancel from the button, which shares one token with every request and read. An error box appears
 * for failures but not for a cancel.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace QuaviZo.sources
{
    /// <summary>
    /// Downloads files (an update, a tool) into a folder, with its progress; res tells whether all came.
    /// </summary>
    public partial class DownloadWindow : Window
    {
        /// <summary>True when every file was downloaded into the folder.</summary>
        public bool res = false;
        private readonly List<string> urls;
        private readonly string directory;
        private readonly List<string> names;

        public DownloadWindow(List<string> urls, string directory, List<string> names)
        {
            InitializeComponent();
            this.urls = urls;
            this.directory = directory;
            this.names = names;
            Title = "Download";
            // Starting on Loaded lets the window appear before the first request is sent.
            Loaded += async (s, e) => await download();
        }

        /// <summary>
        /// One token covers every request and read in the run, so a single cancel stops the current
        /// file and all the files after it.
        /// </summary>
        private readonly System.Threading.CancellationTokenSource cancel = new System.Threading.CancellationTokenSource();

        /// <summary>Downloads each URL into the folder, under the name given or the URL's last part.</summary>
        private async System.Threading.Tasks.Task download()
        {
            try
            {
                // CreateDirectory does nothing when the folder already exists.
                System.IO.Directory.CreateDirectory(directory);
                using (System.Net.Http.HttpClient client = new System.Net.Http.HttpClient())
                {
                    for (int i = 0; i < urls.Count; i++)
                    {
                        // names[i] is used when it exists; otherwise the text after the last '/'
                        // is used, so a URL ending in "/tools/setup.zip" gives "setup.zip".
                        string name = (names != null && i < names.Count) ? names[i] : urls[i].Substring(urls[i].LastIndexOf('/') + 1);
                        fileText.Text = name;
                        // ResponseHeadersRead returns once the headers arrive, so the body is
                        // streamed in chunks instead of buffered whole, and progress can move
                        // during the download.
                        using (var response = await client.GetAsync(urls[i], System.Net.Http.HttpCompletionOption.ResponseHeadersRead, cancel.Token))
                        {
                            // A non-success status throws here and ends the whole run, including
                            // any files not yet fetched.
                            response.EnsureSuccessStatusCode();
                            long? total = response.Content.Headers.ContentLength;
                            using (var from = await response.Content.ReadAsStreamAsync())
                            using (var to = System.IO.File.Create(System.IO.Path.Combine(directory, name)))
                            {
                                byte[] buffer = new byte[81920];
                                long done = 0;
                                int n;
                                while ((n = await from.ReadAsync(buffer, 0, buffer.Length, cancel.Token)) > 0)
                                {
                                    await to.WriteAsync(buffer, 0, n, cancel.Token);
                                    done += n;
                                    // Without a Content-Length, total is null, the comparison is
                                    // false and the bar stays at 0. Otherwise 40960 of 81920 bytes
                                    // shows 50.
                                    progress.Value = total > 0 ? 100.0 * done / total.Value : 0;
                                }
                            }
                        }
                    }
                }
                res = true;
            }
            catch (Exception e)
            {
                // A cancel also arrives here as an exception; the flag tells it apart so that no
                // error box appears.
                if (!cancel.IsCancellationRequested) MessageBox.Show(e.Message, Title);
            }
            // Close runs after success, failure and cancel alike, so the caller reads res once the
            // window is gone.
            Close();
        }

        private void clickCancel(object sender, RoutedEventArgs e)
        {
            // Cancelling the token aborts the pending request or read, which throws into
            // download's catch.
            cancel.Cancel();
        }
    }
}
