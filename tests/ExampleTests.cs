/*
 * Runs end-to-end browser tests against the example app. The fixture finds the folder holding the
 * solution file, starts the prebuilt example with dotnet run on a fixed loopback port, and polls
 * it over HTTP until it answers. It then launches Chromium through Playwright. Each test opens its
 * own tab through OpenExample, which returns once the status shows the two-page document is
 * loaded. The test then drives buttons, dialogs, the viewer iframe or the mouse, and checks text,
 * attributes or canvas pixels. xUnit's IClassFixture shares one fixture across ExampleTests, so
 * the process and browser start once and are torn down once.
 */
using System.Diagnostics;
using Microsoft.Playwright;
using static Microsoft.Playwright.Assertions;

namespace com.evrivo.blazor.pdf.Tests
{
    /// <summary>
    /// Starts the example on loopback and opens it in Debian's headless chromium.
    /// </summary>
    public sealed class ExampleFixture : IAsyncLifetime
    {
        public const string Url = "http://127.0.0.1:5199/";
        private Process? _example;
        private IPlaywright? _playwright;
        private IBrowser? _browser;

        public async Task InitializeAsync()
        {
            var root = AppContext.BaseDirectory;
            // Walks up from the test output directory one parent at a time, so the solution file
            // must exist in some ancestor directory.
            while (!File.Exists(Path.Combine(root, "com.evrivo.blazor.pdf.slnx")))
            {
                root = Path.GetDirectoryName(root)!;
            }
            // The --no-build flag needs the example to be built already, and the relative project
            // path resolves against the solution folder set as the working directory.
            _example = Process.Start(new ProcessStartInfo("dotnet", $"run --no-build --project example --urls {Url}") { WorkingDirectory = root });
            using var http = new HttpClient();
            // Up to 121 attempts about half a second apart. The filter lets the 121st connection
            // failure escape and fail the fixture. Any HTTP response, even an error status, ends
            // the wait, because GetAsync throws only when no response arrives.
            for (var i = 0; ; i++)
            {
                try
                {
                    await http.GetAsync(Url);
                    break;
                }
                catch (HttpRequestException) when (i < 120)
                {
                    await Task.Delay(500);
                }
            }
            _playwright = await Playwright.CreateAsync();
            // Uses the Chromium installed on the system rather than a browser downloaded by
            // Playwright, with the GPU and background traffic switched off.
            _browser = await _playwright.Chromium.LaunchAsync(new()
            {
                ExecutablePath = "/usr/bin/chromium",
                Args = new[] { "--no-sandbox", "--disable-gpu", "--disable-background-networking", "--disable-component-update", "--disable-sync" },
            });
        }

        /// <summary>
        /// A new tab on the example, once both pages are on its canvas.
        /// </summary>
        public async Task<IPage> OpenExample()
        {
            var page = await _browser!.NewPageAsync();
            await page.GotoAsync(Url);
            // The Playwright assertion retries until the text appears or its timeout passes, so
            // the page has been rendered and the document counted before any test acts.
            await Expect(page.Locator("#status")).ToContainTextAsync("of 2");
            return page;
        }

        public async Task DisposeAsync()
        {
            // The browser is closed before the Playwright driver is disposed, since closing goes
            // through that driver.
            await _browser!.CloseAsync();
            _playwright!.Dispose();
            // Passing true kills the whole process tree, which also ends the example app that
            // dotnet run starts as a child.
            _example!.Kill(true);
        }
    }

    public class ExampleTests : IClassFixture<ExampleFixture>
    {
        private readonly ExampleFixture _example;

        public ExampleTests(ExampleFixture example)
        {
            _example = example;
        }

        [Fact]
        public async Task ViewerModal_ShowsThePdfAndAnswersOkOrClose()
        {
            var page = await _example.OpenExample();
            await page.ClickAsync("#view");
            // The document path /sample.pdf reaches pdf.js URL-encoded, with the slash written as
            // %2f.
            await Expect(page.Locator("iframe")).ToHaveAttributeAsync("src", "_content/com.evrivo.blazor.pdf/pdfjs/web/viewer.html?file=%2fsample.pdf");
            // The page count inside the viewer frame shows that pdf.js itself loaded the file,
            // beyond the modal rendering the iframe.
            await Expect(page.FrameLocator("iframe").Locator("#numPages")).ToHaveTextAsync("of 2");
            await page.ClickAsync("text=OK");
            // OK answers true and closing answers false. A backdrop count of zero shows the second
            // answer also removed the modal.
            await Expect(page.Locator("#result")).ToHaveTextAsync("True");
            await page.ClickAsync("#view");
            await page.ClickAsync(".modal-close");
            await Expect(page.Locator("#result")).ToHaveTextAsync("False");
            await Expect(page.Locator(".modal-backdrop")).ToHaveCountAsync(0);
        }

        [Fact]
        public async Task ShowException_ShowsTheMessageUntilOk()
        {
            var page = await _example.OpenExample();
            await page.ClickAsync("#error");
            // The message arrives encoded with spaces as plus signs, so the pluses are escaped
            // here to match literally. The $ anchors it at the end of the address.
            await Expect(page.Locator("iframe")).ToHaveAttributeAsync("src", new System.Text.RegularExpressions.Regex("Something\\+went\\+wrong$"));
            await page.ClickAsync("text=OK");
            await Expect(page.Locator(".modal-backdrop")).ToHaveCountAsync(0);
        }

        /// <summary>
        /// The 612 by 792 background page fits the 400 by 500 canvas at 500/792, so it is 386 wide;
        /// the 300 by 400 page at scale 0.5 lies on it at the origin.
        /// </summary>
        [Fact]
        public async Task Canvas_DrawsTheFittedBackgroundBeneathThePage()
        {
            var page = await _example.OpenExample();
            // Reads the RGBA of single pixels. At 500/792 the 612 by 792 background becomes about
            // 386 by 500, and the page at scale 0.5 covers 0..150 by 0..200. So (200, 300) lies on
            // the background only, (395, 300) lies past its right edge, and (75, 75) lies inside
            // the page.
            var pixels = await page.EvaluateAsync<int[][]>("() => [[200, 300], [395, 300], [75, 75]].map(([x, y]) => Array.from(document.querySelector('canvas').getContext('2d').getImageData(x, y, 1, 1).data))");
            Assert.Equal(new[] { 51, 102, 204, 255 }, pixels[0]);
            // Only alpha is checked here, since nothing is drawn past the 386th column.
            Assert.Equal(0, pixels[1][3]);
            Assert.Equal(new[] { 204, 51, 51, 255 }, pixels[2]);
        }

        [Fact]
        public async Task LoadPage_KeepsThePageNumberWithinTheDocument()
        {
            var page = await _example.OpenExample();
            var status = page.Locator("#status");
            // Page 2 is shown first. Next cannot go past the count of 2, and previous stops at 1.
            // The sizes are the drawn sizes at scale 0.5, so 300 by 400 becomes 150 x 200 and 612
            // by 792 becomes 306 x 396.
            await Expect(status).ToHaveTextAsync("Page 2 of 2, 150 x 200 at 0, 0");
            await page.ClickAsync("#next");
            await Expect(status).ToHaveTextAsync("Page 2 of 2, 150 x 200 at 0, 0");
            await page.ClickAsync("#previous");
            await Expect(status).ToHaveTextAsync("Page 1 of 2, 306 x 396 at 0, 0");
            await page.ClickAsync("#previous");
            await Expect(status).ToHaveTextAsync("Page 1 of 2, 306 x 396 at 0, 0");
        }

        [Fact]
        public async Task DragablePage_FollowsTheMouseWhileTheButtonIsDown()
        {
            var page = await _example.OpenExample();
            var canvas = (await page.Locator("canvas").BoundingBoxAsync())!;
            // The press at (20, 20) lands inside the 150 by 200 page at the canvas origin. The
            // four-step move sends several move events, whose deltas add up to (40, 30), the
            // corner's final place.
            await page.Mouse.MoveAsync(canvas.X + 20, canvas.Y + 20);
            await page.Mouse.DownAsync();
            await page.Mouse.MoveAsync(canvas.X + 60, canvas.Y + 50, new() { Steps = 4 });
            await page.Mouse.UpAsync();
            await Expect(page.Locator("#status")).ToHaveTextAsync("Page 2 of 2, 150 x 200 at 40, 30");
        }

        [Fact]
        public async Task Prompt_ReturnsWhatTheUserTyped()
        {
            var page = await _example.OpenExample();
            // The handler is registered before the click so the prompt is answered with Ada;
            // without a listener Playwright dismisses dialogs.
            page.Dialog += async (_, dialog) => await dialog.AcceptAsync("Ada");
            await page.ClickAsync("#prompt");
            await Expect(page.Locator("#result")).ToHaveTextAsync("Ada");
        }
    }
}
