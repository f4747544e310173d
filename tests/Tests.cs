/*
 * Drives Form1 and WinMain through xUnit. One test rewrites VJPlayer.xml and then restores it. Two
 * run WinMain on their own STA thread and act on the window at the first idle event. One checks
 * ToElement against a raw node buffer.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using VJPlayer;
using Xunit;

// Form1 and the engine in Module.w are shared, so the tests of one class run one at a time.
public unsafe class Tests {
    static readonly string Settings = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "VJPlayer.xml");

    /// <summary>
    /// Runs WinMain on an STA thread; once the window is up, onIdle gets it, once.
    /// </summary>
    static int RunWinMain(Action<Form1> onIdle) {
        int result = -1;
        var thread = new Thread(() => {
            EventHandler idle = null;
            idle = (sender, e) => {
                // Unsubscribing before onIdle runs keeps later idle events from calling it again.
                Application.Idle -= idle;
                onIdle((Form1)Application.OpenForms[0]);
            };
            Application.Idle += idle;
            // Blocks in the message loop until the form closes, and result is read only after
            // Join.
            result = Module.WinMain(null, null, null, 1);
        });
        thread.SetApartmentState(ApartmentState.STA);
        thread.Start();
        thread.Join();
        return result;
    }

    [Fact]
    public void NewWindowShowsTheSettingsFileAndDefaultsForWhatItLeavesOut() {
        string shipped = File.ReadAllText(Settings);
        try {
            // There is no loop attribute, so Loop must come out checked from its default of 1.
            File.WriteAllText(Settings, "<VJPlayer show=\"a.show\" media=\"clips\" bpm=\"98.5\" fullscreen=\"1\" vsync=\"0\" mute=\"1\" />");
            using (var form = new Form1()) {
                Assert.Equal("a.show", form.ShowFile.Text);
                Assert.Equal("clips", form.MediaFolder.Text);
                Assert.Equal(98.5m, form.Bpm.Value);
                Assert.True(form.FullScreen.Checked);
                Assert.False(form.VSync.Checked);
                Assert.True(form.Loop.Checked);
                Assert.True(form.Mute.Checked);
            }
        }
        finally {
            // Puts the shipped settings back so the other tests read the original file.
            File.WriteAllText(Settings, shipped);
        }
    }

    [Fact]
    public void PlayCreatesTheEngineAndWinMainPlaysAndFreesIt() {
        bool created = false;
        int result = RunWinMain(form => {
            // The settings file itself serves as the show path here, and the assertions below
            // expect Play to accept it.
            form.ShowFile.Text = Settings;
            form.Play.PerformClick();
            created = Module.w != null;
        });
        Assert.True(created);
        Assert.Equal(0, result);
        Assert.True(Module.w == null);
    }

    [Fact]
    public void PlayWithoutAShowFileKeepsTheWindowOpenAndNoEngine() {
        bool open = false, engine = true;
        int result = RunWinMain(form => {
            form.ShowFile.Text = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "missing.show");
            form.Play.PerformClick();
            open = form.Visible && !form.IsDisposed;
            engine = Module.w != null;
            // Closing lets WinMain return, because the failed Play left the window open.
            form.Close();
        });
        Assert.True(open);
        Assert.False(engine);
        Assert.Equal(0, result);
    }

    [Fact]
    public void ToElementConvertsOnlyTypeCodeOne() {
        byte* node = stackalloc byte[32];
        *(int*)(node + 20) = 1;
        Assert.True(Module.ToElement((TiXmlNode*)node) == (TiXmlElement*)node);
        *(int*)(node + 20) = 0;
        Assert.True(Module.ToElement((TiXmlNode*)node) == null);
        Assert.True(Module.ToElement(null) == null);
    }
}
