/*
 * Main lobby window whose code-behind plays short sound effects from the Sounds folder next to the
 * executable through one shared media player. A bit-flag enum of host UI options is declared
 * alongside it.
 */
using Belrevel.Lobby.Services;
using Belrevel.Lobby.View;
using System;

namespace Belrevel.Lobby
{
    public partial class MainWindow : System.Windows.Window
    {
        /// <summary>
        /// One player serves every call, so opening a new sound replaces any sound that is still
        /// playing.
        /// </summary>
        private readonly System.Windows.Media.MediaPlayer player = new System.Windows.Media.MediaPlayer();

        public MainWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Plays a file of the Sounds folder at the sound-effect volume; an empty name plays the
        /// button click.
        /// </summary>
        public void PlaySound(string sound)
        {
            // The path is built from the application base directory rather than the working
            // directory, so it resolves wherever the lobby is started from.
            player.Open(new Uri(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Sounds", string.IsNullOrEmpty(sound) ? "button.wav" : sound)));
            // The volume is set again on every call, so a changed setting applies to the next
            // sound. MediaPlayer expects values from 0 to 1.
            player.Volume = Belrevel.Lobby.Core.SettingConfigurations.SoundVolume;
            player.Play();
        }
    }

    /// <summary>
    /// Each member is a distinct power of two, so options combine with bitwise OR. No member uses
    /// 0x8000.
    /// </summary>
    [Flags]
    public enum HostUIFlags
    {
        DIALOG = 1,
        DISABLE_HELP_MENU = 2,
        NO3DBORDER = 4,
        SCROLL_NO = 8,
        DISABLE_SCRIPT_INACTIVE = 0x10,
        OPENNEWWIN = 0x20,
        DISABLE_OFFSCREEN = 0x40,
        FLAT_SCROLLBAR = 0x80,
        DIV_BLOCKDEFAULT = 0x100,
        ACTIVATE_CLIENTHIT_ONLY = 0x200,
        OVERRIDEBEHAVIORFACTORY = 0x400,
        CODEPAGELINKEDFONTS = 0x800,
        URL_ENCODING_DISABLE_UTF8 = 0x1000,
        URL_ENCODING_ENABLE_UTF8 = 0x2000,
        ENABLE_FORMS_AUTOCOMPLETE = 0x4000,
        ENABLE_INPLACE_NAVIGATION = 0x10000,
        IME_ENABLE_RECONVERSION = 0x20000,
        THEME = 0x40000,
        NOTHEME = 0x80000,
        NOPICS = 0x100000,
        NO3DOUTERBORDER = 0x200000,
        DISABLE_EDIT_NS_FIXUP = 0x400000,
        LOCAL_MACHINE_ACCESS_CHECK = 0x800000,
        DISABLE_UNTRUSTEDPROTOCOL = 0x1000000,
        HOST_NAVIGATES = 0x2000000,
        ENABLE_REDIRECT_NOTIFICATION = 0x4000000,
        USE_WINDOWLESS_SELECTCONTROL = 0x8000000,
        USE_WINDOWED_SELECTCONTROL = 0x10000000,
        ENABLE_ACTIVEX_INACTIVATE_MODE = 0x20000000,
        DPI_AWARE = 0x40000000
    }
}
