/*
 * Drives the editor gadgets end to end: each test opens text documents in the test IDE, changes
 * settings only through the options dialog, and then checks pixels copied from the screen or the
 * editor's text. The options live in one registry key, which Reset empties and applies again
 * before and after every test, so no setting carries over. Capture, Find and Is turn a screenshot
 * into the bounding box of one colour within a tolerance. Until and TestIde.WaitUntil poll because
 * painting and animation happen asynchronously.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using CalteBex.Gadgets.EditorGadgets;
using CalteBex.Ide;
using CalteBex.SubclassedEditor;
using CalteBex.SubclassedEditor.Animation;
using CalteBex.SubclassedEditor.MessageHandlers;
using Microsoft.Win32;
using Xunit;

namespace CalteBex.Gadgets.Tests
{
    /// <summary>
    /// Editor Gadgets (002 over 008) in the stand-in IDE's editors, set through Tools > Options and
    /// checked on the screen. Text lines are 16 pixels high from y = 1, characters 8 wide from x = 1.
    /// </summary>
    public class EditorGadgetsTests : IDisposable
    {
        /// <summary>
        /// Shared by all tests and never deleted; documents get GUID names, and a picture of the
        /// same colour and width is simply rewritten at the same path.
        /// </summary>
        static readonly string Dir = Path.Combine(Path.GetTempPath(), "EditorGadgetsTests");
        /// <summary>
        /// Documents this test opened; Dispose closes those still listed, so a test that closes one
        /// itself removes it first.
        /// </summary>
        readonly List<EditorDocument> m_open = new List<EditorDocument>();

        public EditorGadgetsTests()
        {
            Directory.CreateDirectory(Dir);
            Assert.NotNull(TestIde.Ide);
            Reset();
        }

        public void Dispose()
        {
            foreach (EditorDocument document in m_open)
                TestIde.Ui(() => document.Frame.CloseFrame(0));
            Reset();
        }

        static RegistryKey s_key;

        /// <summary>The options' key; never closed, as Mono's registry then stalls the package's own key of the same name.</summary>
        static RegistryKey Key { get { return s_key ?? (s_key = CommonUtility.GetPersistenceKey("EditorGadgets")); } }

        /// <summary>Every option back to its default: no value stored, the page applied once.</summary>
        static void Reset()
        {
            // Reset runs from both the constructor and Dispose, so a test that fails midway still
            // leaves the defaults behind.
            foreach (string name in Key.GetValueNames())
                Key.DeleteValue(name);
            SetOptions(c => { });
        }

        EditorDocument Open(string text)
        {
            // Each call writes a new GUID-named file. The view is attached asynchronously, so Open
            // waits until the editor manager has registered a window for the editor.
            string path = Path.Combine(Dir, Guid.NewGuid().ToString("N") + ".txt");
            File.WriteAllText(path, text);
            EditorDocument document = TestIde.Ide.OpenDocument(path);
            m_open.Add(document);
            TestIde.WaitUntil(() => View(document) != null);
            return document;
        }

        static EditorViewWindow View(EditorDocument document)
        {
            EditorViewWindow view;
            // Views are keyed by the editor's window handle as an int; null means no gadget window
            // is registered for that editor.
            return EditorManager.Instance.Editors.TryGetValue((int)document.Editor.Handle, out view) ? view : null;
        }

        /// <summary>Opens Tools > Options on the Editor Gadgets page (or by another way), sets the page's view, then OK.</summary>
        static OptionsDialog.Page SetOptions(Action<OptionsPageControl> set, Action open = null)
        {
            // The opener is posted rather than run through Ui, so this thread can go on to wait
            // for the dialog and then for the gadget page to become current.
            TestIde.Post(open ?? (() => TestIde.Ide.ShowOptions(typeof(OptionsPage).GUID.ToString("B"))));
            var dialog = (OptionsDialog)TestIde.WaitForDialog(f => f is OptionsDialog);
            TestIde.WaitUntil(() => dialog.Current != null && dialog.Current.DialogPage is OptionsPage);
            TestIde.Ui(() =>
            {
                set((OptionsPageControl)((OptionsPage)dialog.Current.DialogPage).Control);
                // Setting the control and accepting happen in one UI call, so the page applies
                // exactly the values just set. The wait afterwards makes sure the dialog has
                // closed before any capture.
                dialog.Accept();
            });
            TestIde.WaitUntil(() => TestIde.Ide.OpenOptions == null);
            // Returns the page that was current, so a caller can check its category and name after
            // the dialog has gone.
            return dialog.Current;
        }

        /// <summary>The editor's client area as the screen shows it, once it painted (or as it is, without a repaint asked).</summary>
        static Bitmap Capture(EditorDocument document, bool repaint = true)
        {
            return TestIde.Ui(() =>
            {
                // Refresh asks for a repaint, and DoEvents drains pending messages before the
                // copy. With repaint false, the shot shows what the editor painted by itself, such
                // as an animation step.
                if (repaint)
                    document.Editor.Refresh();
                Application.DoEvents();
                Size size = document.Editor.ClientSize;
                var bitmap = new Bitmap(size.Width, size.Height);
                using (Graphics g = Graphics.FromImage(bitmap))
                    g.CopyFromScreen(document.Editor.PointToScreen(Point.Empty), Point.Empty, size);
                return bitmap;
            });
        }

        /// <summary>The bounds of the pixels of a colour (within a tolerance), or an empty rectangle.</summary>
        static Rectangle Find(Bitmap bitmap, int r, int g, int b, Rectangle? within = null)
        {
            return Find(bitmap, c => Is(c, r, g, b), within);
        }

        static Rectangle Find(Bitmap bitmap, Func<Color, bool> match, Rectangle? within = null)
        {
            Rectangle area = within ?? new Rectangle(Point.Empty, bitmap.Size);
            // Starting from the opposite extremes lets the first match set all four edges; right
            // still at -1 means nothing matched.
            int left = int.MaxValue, top = int.MaxValue, right = -1, bottom = -1;
            for (int y = area.Top; y < area.Bottom; y++)
                for (int x = area.Left; x < area.Right; x++)
                    if (match(bitmap.GetPixel(x, y)))
                    {
                        left = Math.Min(left, x); top = Math.Min(top, y);
                        right = Math.Max(right, x); bottom = Math.Max(bottom, y);
                    }
            // FromLTRB takes an exclusive right and bottom, hence the +1: a single match at (5, 7)
            // gives a 1×1 rectangle at (5, 7).
            return right < 0 ? Rectangle.Empty : Rectangle.FromLTRB(left, top, right + 1, bottom + 1);
        }

        static void Until(Func<bool> condition)
        {
            // Checks the condition before each 50 ms sleep for up to 15 seconds, so a condition
            // that is already true returns at once, and a timeout fails the test with the message.
            for (DateTime end = DateTime.Now.AddSeconds(15); !condition(); Thread.Sleep(50))
                Assert.True(DateTime.Now < end, "The editor did not get there in time.");
        }

        static bool Is(Color c, int r, int g, int b)
        {
            // The tolerance of 12 per channel absorbs blending and rounding; for example, a
            // capture of 250, 130, 126 still counts as 255, 128, 128.
            return Math.Abs(c.R - r) <= 12 && Math.Abs(c.G - g) <= 12 && Math.Abs(c.B - b) <= 12;
        }

        /// <summary>A mouse message at a client point, as the product sends it (Win32.SendMessage through the IDE).</summary>
        static void Mouse(EditorDocument document, int msg, int x, int y, int keys = 0)
        {
            // The lParam packs the client point as y in the high word and x in the low word, so
            // (2, 8) becomes (8 << 16) | 2. The wParam carries the key state, and the callers pass
            // 1 while the left button is held.
            Win32.SendMessage(document.Editor.Handle, msg, (IntPtr)keys, (IntPtr)((y << 16) | x));
        }

        static void Click(EditorDocument document, int line, int column)
        {
            // Column c starts at x = 1 + 8c and line l at y = 1 + 16l, so +2 and +8 land one pixel
            // into the character and halfway down the line.
            Mouse(document, Win32.WM_LBUTTONDOWN, 2 + 8 * column, 8 + 16 * line, 1);
            Mouse(document, Win32.WM_LBUTTONUP, 2 + 8 * column, 8 + 16 * line);
        }

        static string Picture(Color color, int width = 60, int height = 40)
        {
            string path = Path.Combine(Dir, color.Name + width + ".png");
            using (var bitmap = new Bitmap(width, height))
            {
                using (Graphics g = Graphics.FromImage(bitmap))
                    g.Clear(color);
                bitmap.SetPixel(0, 0, Color.Black);   // a non-tiled picture drops its top left colour
                bitmap.Save(path);
            }
            return path;
        }

        [Fact]
        public void OptionsCommandShowsThePageFromTheRegistryAndApplyStoresEveryValue()
        {
            RegistryKey key = Key;
            // The values are cleared again because Reset's own apply stored them. The page must
            // load from an empty key, and reading ShowRulerTicks inside the callback shows that
            // loading already wrote the default back.
            foreach (string name in key.GetValueNames())
                key.DeleteValue(name);
            object[] shown = null;
            string[] speeds = null;
            OptionsDialog.Page page = SetOptions(c =>
            {
                shown = new object[] { c.ShowRulerTicks, c.LockImageLocation, c.ShowRuler, c.DisplayImage, c.RulerFillColor.ToArgb(),
                                       c.ImagePosition, c.ImageTransparencyValue, c.IndentationGuideSpeed, key.GetValue("ShowRulerTicks") };
                // Finds the speed combo box among all nested controls as the one listing "Medium",
                // and records its item texts in order.
                speeds = Controls(c).OfType<ComboBox>().Select(b => b.Items.Cast<object>().Select(i => i.ToString()))
                    .First(i => i.Contains("Medium")).ToArray();
                // Sets every option on the page, so the assertions below can check that Apply
                // stores each one under its own name.
                c.EditorOnTop = c.EnableAnimatedGifs = c.ShowRuler = c.ShowIndentationGuide = c.AnimateIndentationGuide = true;
                c.AutoCopySelection = c.DisplayImage = c.TileImage = c.ImageTransparency = true;
                c.ShowRulerTicks = c.LockImageLocation = false;
                c.RulerBorderColor = Color.Red;
                c.RulerFillColor = Color.Green;
                c.IndentationGuideLineColor = Color.Blue;
                c.IndentationGuideSpeed = AnimationSpeed.VerySlow;
                c.ImageFilename = "x.png";
                c.ImagePosition = ContentAlignment.BottomLeft;
                c.ImageTransparencyValue = 30;
            }, () => TestIde.Execute("Tools.EditorGadgetsOptions"));

            Assert.Equal(new[] { "CalteBex", "Editor Gadgets" }, new[] { page.Category, page.Name });
            // The defaults, written to the registry as they were first read.
            Assert.Equal(new object[] { true, true, false, false, Color.SteelBlue.ToArgb(), ContentAlignment.TopRight, 50, AnimationSpeed.Medium, "True" }, shown);
            // The combo box lists the speeds from fastest to slowest.
            Assert.Equal(new[] { "Very Fast", "Fast", "Medium", "Slow", "Very Slow" }, speeds);
            // Booleans are stored as the strings "True" and "False", colours as ARGB integers, and
            // enums and numbers as integers.
            foreach (string name in new[] { "EditorOnTop", "EnableAnimatedGifs", "ShowRuler", "ShowIndentationGuide", "AnimateIndentationGuide",
                                            "AutoCopySelection", "DisplayImage", "TileImage", "ImageTransparency" })
                Assert.Equal("True", key.GetValue(name));
            Assert.Equal("False", key.GetValue("ShowRulerTicks"));
            Assert.Equal("False", key.GetValue("LockImageLocation"));
            Assert.Equal(Color.Red.ToArgb(), key.GetValue("RulerBorderColor"));
            Assert.Equal(Color.Green.ToArgb(), key.GetValue("RulerFillColor"));
            Assert.Equal(Color.Blue.ToArgb(), key.GetValue("IndentationGuideLineColor"));
            Assert.Equal((int)AnimationSpeed.VerySlow, key.GetValue("IndentationGuideSpeed"));
            Assert.Equal("x.png", key.GetValue("ImageFilename"));
            Assert.Equal((int)ContentAlignment.BottomLeft, key.GetValue("ImagePosition"));
            Assert.Equal(30, key.GetValue("ImageTransparencyValue"));
        }

        static IEnumerable<Control> Controls(Control control)
        {
            // Flattens the control tree depth first, with each control listed before its children.
            return control.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(Controls(c)));
        }

        [Fact]
        public void ImageIsDrawnAtItsPositionWithItsTransparencyInEveryEditor()
        {
            // Both editors exist before the options change, so the check covers editors that were
            // already open; the second is checked first, and then the first is brought to the
            // front.
            EditorDocument first = Open("text"), second = Open("more text");
            SetOptions(c =>
            {
                c.DisplayImage = c.ImageTransparency = true;
                c.ImageTransparencyValue = 50;
                c.ImageFilename = Picture(Color.Red);
                c.ImagePosition = ContentAlignment.BottomRight;
            });
            foreach (EditorDocument document in new[] { second, first })
            {
                TestIde.Ui(() => document.Show());
                Bitmap shot = Capture(document);
                // Red at 50 transparency over white blends to about 255, 128, 128. The whole 60×40
                // picture must show in that colour, with its right and bottom edges near the
                // view's edges.
                Rectangle red = Find(shot, 255, 128, 128);   // half red over white
                Assert.Equal(new Size(60, 40), red.Size);
                Assert.InRange(shot.Width - red.Right, 0, 30);
                Assert.InRange(shot.Height - red.Bottom, 0, 40);
            }
        }

        [Fact]
        public void ImageScrollsWithTheTextOnlyWhenNotLocked()
        {
            // Eighty lines are taller than the view, so scrolling to the end moves the first
            // screen out of sight.
            EditorDocument document = Open(string.Join("\n", Enumerable.Range(0, 80).Select(i => "line " + i)));
            SetOptions(c => { c.DisplayImage = true; c.ImageFilename = Picture(Color.Red); c.LockImageLocation = false; });
            Assert.Equal(new Size(60, 40), Find(Capture(document), 255, 0, 0).Size);

            // Scrolling moves the caret to the end. While the image is unlocked, it scrolls away
            // with the text and no pure red remains; once it is locked, it is back in the view.
            TestIde.Ui(() => { document.Editor.Select(document.Editor.TextLength, 0); document.Editor.ScrollToCaret(); });
            Assert.Equal(Rectangle.Empty, Find(Capture(document), 255, 0, 0));

            SetOptions(c => c.LockImageLocation = true);
            Assert.Equal(new Size(60, 40), Find(Capture(document), 255, 0, 0).Size);
        }

        [Fact]
        public void TiledImageCoversTheView()
        {
            EditorDocument document = Open("");
            // Each 30×20 tile has a black top-left pixel, and in tiled mode that pixel is kept.
            // This puts a black dot at each tile's origin, for example at (31, 20) for the second
            // tile of the second row.
            SetOptions(c => { c.DisplayImage = c.TileImage = true; c.ImageFilename = Picture(Color.Blue, 30, 20); });
            Bitmap shot = Capture(document);
            Rectangle blue = Find(shot, 0, 0, 255);
            // Blue must span nearly the whole view and fill its centre point.
            Assert.True(blue.Width > shot.Width - 60 && blue.Height > shot.Height - 50, blue.ToString());
            Assert.True(Is(shot.GetPixel(shot.Width / 2, shot.Height / 2), 0, 0, 255));
            Assert.Equal(1, blue.Left);                                  // from the text's left edge on, tiles 30 wide
            Assert.True(Is(shot.GetPixel(1 + 30, 20), 0, 0, 0));
        }

        [Fact]
        public void AnimatedGifShowsItsFramesInTurn()
        {
            string gif = Path.Combine(Dir, "anim.gif");
            File.WriteAllBytes(gif, Gif(40, 30, Color.Red, Color.Blue));
            EditorDocument document = Open("text");
            SetOptions(c => { c.DisplayImage = c.EnableAnimatedGifs = true; c.ImageFilename = gif; c.ImagePosition = ContentAlignment.TopLeft; });
            var seen = new HashSet<string>();
            // Samples one pixel inside the 40×30 image at the top left, up to 20 times and 150 ms
            // apart, until both frame colours have been seen. Any other colour is recorded by name
            // and fails the comparison.
            for (int i = 0; i < 20 && seen.Count < 2; i++, Thread.Sleep(150))
            {
                Color c = Capture(document).GetPixel(36, 15);
                seen.Add(Is(c, 255, 0, 0) ? "red" : Is(c, 0, 0, 255) ? "blue" : c.ToString());
            }
            // The order in which the colours are first seen depends on timing, so the set is
            // sorted before comparing.
            Assert.Equal(new[] { "blue", "red" }, seen.OrderBy(s => s));
        }

        /// <summary>A GIF of one frame per colour, each shown half a second, looping.</summary>
        static byte[] Gif(int width, int height, params Color[] frames)
        {
            var stream = new MemoryStream();
            var w = new BinaryWriter(stream);
            w.Write("GIF89a".ToCharArray()); w.Write((short)width); w.Write((short)height);
            w.Write(new byte[] { 0xF0, 0, 0 });                    // a global table of two colours
            // Only the first two colours fill the table; a frame's pixels use index f % 2, so
            // frame 0 shows the first colour and frame 1 the second.
            foreach (Color c in frames.Take(2))
                w.Write(new[] { c.R, c.G, c.B });
            w.Write(new byte[] { 0x21, 0xFF, 11 }); w.Write("NETSCAPE2.0".ToCharArray()); w.Write(new byte[] { 3, 1, 0, 0, 0 });
            for (int f = 0; f < frames.Length; f++)
            {
                w.Write(new byte[] { 0x21, 0xF9, 4, 0, 50, 0, 0, 0, 0x2C, 0, 0, 0, 0 });
                w.Write((short)width); w.Write((short)height); w.Write((byte)0);
                // LZW with 2-bit colours: clear, pixel, pixel, ... keeps every code 3 bits wide.
                var codes = new List<int>();
                for (int i = 0; i < width * height; i += 2)
                    codes.AddRange(new[] { 4, f % 2, f % 2 });
                codes.Add(5);
                var data = new List<byte>();
                // Packs the 3-bit codes least significant bit first. After codes 4, 0, 0, count
                // reaches 9: one byte holding 4 is written, and 1 bit carries over into the next
                // byte.
                int bits = 0, count = 0;
                foreach (int code in codes)
                    for (bits |= code << count, count += 3; count >= 8; bits >>= 8, count -= 8)
                        data.Add((byte)bits);
                // Writes the bits still pending as the last byte.
                data.Add((byte)bits);
                w.Write((byte)2);
                // The data goes out in sub-blocks of at most 255 bytes, each led by its length,
                // and the zero written after the loop ends the frame's data.
                for (int i = 0; i < data.Count; i += 255)
                {
                    w.Write((byte)Math.Min(255, data.Count - i));
                    w.Write(data.Skip(i).Take(255).ToArray());
                }
                w.Write((byte)0);
            }
            w.Write((byte)0x3B);
            return stream.ToArray();
        }

        [Fact]
        public void MissingImageFileIsLoggedOnceForAllEditors()
        {
            Open("one");
            Open("two");
            string missing = Path.Combine(Dir, Guid.NewGuid() + ".png");
            SetOptions(c => { c.DisplayImage = true; c.ImageFilename = Picture(Color.Red); });   // found: the next miss is told
            SetOptions(c => c.ImageFilename = missing);
            SetOptions(c => c.ShowRuler = true);
            // Two editors are open and the missing name is applied twice, once directly and once
            // with an unrelated change, yet the log must hold the message once. The GUID in the
            // name keeps lines written by other runs out of the count.
            string message = "Unable to find graphic file '" + missing + "'";
            string log = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CalteBex.log");
            Assert.Equal(1, File.ReadAllLines(log).Count(l => l.Contains(message)));
        }

        [Fact]
        public void TextIsDrawnOverTheImageOnlyWhenAsked()
        {
            EditorDocument document = Open("abcdefghijklmnop\nabcdefghijklmnop");
            SetOptions(c => { c.DisplayImage = true; c.ImageFilename = Picture(Color.Red); c.ImagePosition = ContentAlignment.TopLeft; });
            // Inside this area the picture is pure red and the page behind it is white, so a pixel
            // with red below 160 can only belong to a dark glyph.
            var image = new Rectangle(20, 2, 50, 30);
            Func<Color, bool> text = c => c.R < 160;
            // By default the image covers the text here, so no glyph pixel shows through.
            Assert.Equal(Rectangle.Empty, Find(Capture(document), text, image));

            // With EditorOnTop, the glyphs show across more than 40 pixels of that area.
            SetOptions(c => c.EditorOnTop = true);
            Bitmap shot = Capture(document);
            Assert.True(Find(shot, text, image).Width > 40);
            Assert.True(Is(shot.GetPixel(72, 36), 255, 0, 0));
        }

        [Fact]
        public void RulerBandWithTicksFollowsTheCaretLine()
        {
            EditorDocument document = Open("zero\none\ntwo\nthree\nfour");
            SetOptions(c => { c.ShowRuler = true; c.RulerFillColor = Color.Red; c.RulerBorderColor = Color.Blue; });
            Click(document, 2, 1);
            Bitmap shot = Capture(document);
            Rectangle band = Find(shot, 255, 217, 217);       // red at 0.15 over white
            Assert.InRange(band.Top, 33, 35);
            Assert.InRange(band.Height, 12, 15);
            Assert.True(band.Width > shot.Width - 40);
            Rectangle frame = Find(shot, 0, 0, 255);
            Assert.InRange(frame.Top, 32, 34);
            Assert.InRange(frame.Bottom, 47, 49);
            // A tick under every column, the longest under every tenth.
            Assert.True(Is(shot.GetPixel(1 + 8 * 10, frame.Bottom - 6), 0, 0, 255));
            Assert.False(Is(shot.GetPixel(1 + 8 * 9, frame.Bottom - 6), 0, 0, 255));
            Assert.True(Is(shot.GetPixel(1 + 8 * 9, frame.Bottom - 2), 0, 0, 255));

            Click(document, 4, 1);
            Assert.InRange(Find(Capture(document), 255, 217, 217).Top, 65, 67);
        }

        [Fact]
        public void IndentationGuideSlidesToTheCaretLineIndent()
        {
            EditorDocument document = Open("top\n        deep\n    half");
            SetOptions(c =>
            {
                c.ShowIndentationGuide = c.AnimateIndentationGuide = true;
                c.IndentationGuideLineColor = Color.Green;
                c.IndentationGuideSpeed = AnimationSpeed.VerySlow;
            });
            // Returns the left edge of the green pixels within the top-left 100×110 area only when
            // they stand more than 100 pixels tall, and -1 otherwise.
            Func<bool, int> guide = repaint => { Rectangle r = Find(Capture(document, repaint), 0, 128, 0, new Rectangle(0, 0, 100, 110)); return r.Height > 100 ? r.Left : -1; };
            // Clicks a position, then records every guide position seen on unforced paints until
            // it reaches the expected end, so the list holds the steps of any animation.
            Func<int, int, int, List<int>> slide = (line, column, end) =>
            {
                var seen = new List<int>();                      // on the screen as it paints by itself
                Click(document, line, column);
                Until(() => { seen.Add(guide(false)); return seen.Last() == end; });
                return seen;
            };
            Click(document, 1, 10);
            Until(() => guide(true) == 1 + 8 * 8);
            DateTime start = DateTime.Now;
            // With animation on, the guide must be seen strictly between 33 and 65 on its way, and
            // the move must take between a quarter second and three seconds.
            Assert.Contains(slide(2, 6, 1 + 8 * 4), x => x > 1 + 8 * 4 && x < 1 + 8 * 8);
            Assert.InRange((DateTime.Now - start).TotalSeconds, 0.25, 3);   // Very Slow: 0.45 s, the last steps within a pixel of the end
            Bitmap shot = Capture(document);
            // Counts green pixels in 40 rows from y 60 at the guide's new x; 10 to 30 of them
            // means the line is broken rather than solid or absent.
            int dashes = Enumerable.Range(60, 40).Count(y => Is(shot.GetPixel(1 + 8 * 4, y), 0, 128, 0));
            Assert.InRange(dashes, 10, 30);

            SetOptions(c => c.AnimateIndentationGuide = false);
            // Without animation, the guide returns to 65 with no position in between.
            Assert.DoesNotContain(slide(1, 10, 1 + 8 * 8), x => x > 1 + 8 * 4 && x < 1 + 8 * 8);
        }

        [Fact]
        public void MouseSelectionIsCopiedAndMiddleClickPastesAtThePoint()
        {
            EditorDocument document = Open("first second\nthird");
            TestIde.Ui(() => Clipboard.SetText("before"));
            Action select = () =>
            {
                Mouse(document, Win32.WM_LBUTTONDOWN, 2, 8, 1);
                Mouse(document, Win32.WM_MOUSEMOVE, 400, 8, 1);
                Mouse(document, Win32.WM_LBUTTONUP, 400, 8);
            };
            select();
            Assert.Equal("first second", TestIde.Ui(() => document.Editor.SelectedText));
            // The option is still off, so the selection leaves the clipboard unchanged.
            Assert.Equal("before", TestIde.Ui(() => Clipboard.GetText()));

            SetOptions(c => c.AutoCopySelection = true);
            Thread.Sleep(600);   // not a double click (a word selection)
            select();
            Assert.Equal("first second", TestIde.Ui(() => Clipboard.GetText()));

            Point at = TestIde.Ui(() => document.Editor.PointToScreen(new Point(1 + 8 * 2, 8 + 16)));
            using (var xdotool = System.Diagnostics.Process.Start("xdotool", "mousemove " + at.X + " " + at.Y + " click 2"))   // a real middle click
                xdotool.WaitForExit();
            Until(() => TestIde.Ui(() => document.Editor.Text) == "first second\r\nthfirst secondird");
        }

        [Fact]
        public void EditorsOpenedAfterLoadGetTheGadgetsKeepWorkingAndDropThemOnClose()
        {
            // The ruler is turned on before the document opens, so the handlers must attach to an
            // editor created after the options were loaded.
            SetOptions(c => c.ShowRuler = true);
            EditorDocument document = Open("abc");
            EditorViewWindow view = View(document);
            // Each view holds a paint handler and a mouse-selection handler, looked up by name; an
            // unknown name gives null.
            Assert.IsType<PaintHandler>(view.GetMessageHandler("PaintHandler"));
            Assert.IsType<MouseSelectionHandler>(view.GetMessageHandler("MouseSelectionHandler"));
            Assert.Null(view.GetMessageHandler("Other"));
            // The default ruler fill, steel blue at 0.15 over white, comes to about 227, 236, 244.
            Assert.NotEqual(Rectangle.Empty, Find(Capture(document), 227, 236, 244));   // steel blue at 0.15

            Click(document, 0, 3);
            // After the click at column 3, a WM_CHAR adds "d" at the end, so input still reaches
            // the editor through the gadgets.
            Win32.SendMessage(document.Editor.Handle, Win32.WM_CHAR, (IntPtr)'d', IntPtr.Zero);
            Assert.Equal("abcd", TestIde.Ui(() => document.Editor.Text));

            TestIde.Ui(() => document.Frame.Hide());                     // hidden and shown again: a new view
            TestIde.Ui(() => document.Show());
            Assert.NotNull(View(document));
            Assert.NotEqual(Rectangle.Empty, Find(Capture(document), 227, 236, 244));

            // The handle is read before closing. After the close, the manager no longer holds that
            // key and the old view's handle is zero.
            int handle = (int)document.Editor.Handle;
            view = View(document);
            TestIde.Ui(() => document.Frame.CloseFrame(0));
            // Removed from the list so Dispose does not close this frame a second time.
            m_open.Remove(document);
            Assert.False(EditorManager.Instance.Editors.ContainsKey(handle));
            Assert.Equal(IntPtr.Zero, view.Handle);
        }
    }
}
