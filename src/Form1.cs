/*
 * Fills the launcher's controls from the VJPlayer element of VJPlayer.xml, which is parsed into a
 * native document that lives only during the constructor. Play builds the engine from the
 * controls. Every string handed to native code goes through Ansi and is released in one batch by
 * FreeAnsi, at the end of the constructor and of each click.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace VJPlayer {

    /// <summary>
    /// The launcher: it shows the settings of VJPlayer.xml, and Play creates the engine in the
    /// global w, which WinMain plays once the window has closed.
    /// </summary>
    internal unsafe class Form1 : Form {
        internal TextBox ShowFile = new TextBox { Width = 300 };
        internal TextBox MediaFolder = new TextBox { Width = 300 };
        internal NumericUpDown Bpm = new NumericUpDown { DecimalPlaces = 1, Maximum = 999 };
        internal CheckBox FullScreen = new CheckBox { Text = "Full screen" };
        internal CheckBox VSync = new CheckBox { Text = "Vertical sync" };
        internal CheckBox Loop = new CheckBox { Text = "Loop" };
        internal CheckBox Mute = new CheckBox { Text = "Mute" };
        internal Button Play = new Button { Text = "Play" };
        /// <summary>
        /// Unmanaged buffers from Ansi that are waiting for the next FreeAnsi.
        /// </summary>
        readonly List<IntPtr> ansi = new List<IntPtr>();

        public Form1() {
            Text = "VJPlayer";
            Width = 340;
            Height = 400;
            var panel = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown };
            panel.Controls.AddRange(new Control[] { new Label { Text = "Show" }, ShowFile, new Label { Text = "Media" }, MediaFolder,
                new Label { Text = "BPM" }, Bpm, FullScreen, VSync, Loop, Mute, Play });
            Controls.Add(panel);
            Play.Click += OnPlay;
            TiXmlDocument doc;
            // The document is a stack value that AssignDocument parses into, and DestroyNode below
            // tears it down before doc goes out of scope.
            Module.AssignDocument(&doc, Ansi(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "VJPlayer.xml"))));
            TiXmlElement* settings = Module.ToElement(Module.FirstChildNamed((TiXmlNode*)&doc, Ansi("VJPlayer")));
            ShowFile.Text = Setting(settings, "show");
            MediaFolder.Text = Setting(settings, "media");
            // A missing attribute takes the given default: bpm="98.5" gives 98.5, no bpm gives
            // 120, and with no loop attribute Loop is checked because its default is 1.
            Bpm.Value = (decimal)Module.SafeFloat(settings, Ansi("bpm"), 120);
            FullScreen.Checked = Module.SafeInteger(settings, Ansi("fullscreen"), 0) != 0;
            VSync.Checked = Module.SafeInteger(settings, Ansi("vsync"), 1) != 0;
            Loop.Checked = Module.SafeInteger(settings, Ansi("loop"), 1) != 0;
            Mute.Checked = Module.SafeInteger(settings, Ansi("mute"), 0) != 0;
            Module.DestroyNode((TiXmlNode*)&doc);
            FreeAnsi();
        }

        string Setting(TiXmlElement* settings, string name) {
            sbyte* value = Module.SafeString(settings, Ansi(name), Ansi(""));
            // The value is copied into a managed string at once, before DestroyNode and FreeAnsi
            // release memory it may point into. An absent attribute yields the empty default.
            return new string(value, 0, (int)Module.strlen(value));
        }

        void OnPlay(object sender, EventArgs e) {
            // The engine is stored in the shared w before initialization, so WinMain can find it
            // after Close.
            Module.w = Module.ResetPlayer((CVJPlayer*)Module.@new((uint)sizeof(CVJPlayer)));
            if (Module.InitializePlayer(Module.w, Ansi(ShowFile.Text), Ansi(MediaFolder.Text), (float)Bpm.Value,
                    FullScreen.Checked, VSync.Checked, Loop.Checked, Mute.Checked)) {
                Close();
            }
            else {
                // On failure the engine is deleted and w is cleared, so the window stays open with
                // no engine.
                Module.DeletePlayer(Module.w, 1);
                Module.w = null;
                Module.MessageBoxA(null, Ansi("The show could not be opened: " + ShowFile.Text), Ansi("VJPlayer"), 0);
            }
            // Frees this click's strings on both paths, including those passed to
            // InitializePlayer.
            FreeAnsi();
        }

        /// <summary>
        /// Native code takes single-byte strings; each one is freed by the next FreeAnsi.
        /// </summary>
        sbyte* Ansi(string text) {
            IntPtr p = Marshal.StringToHGlobalAnsi(text);
            ansi.Add(p);
            return (sbyte*)p;
        }

        void FreeAnsi() {
            foreach (IntPtr p in ansi) {
                Marshal.FreeHGlobal(p);
            }
            ansi.Clear();
        }
    }
}
