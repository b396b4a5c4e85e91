/*
 * Lets the user adjust sound and music volume in a popup over the lobby window. Slider moves and
 * the on/off icons write straight into SettingConfigurations and pass the value to the owning
 * LobbyWindow's ChangeBackgroundVolume, false for sound and true for music, so the lobby's audio
 * follows at once. The values reach the app config only when the popup closes, either through the
 * close button or by the window losing focus. Both paths restore the owner's opacity, dismiss the
 * popup on the lobby and save.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Belrevel.Lobby.ViewModel;
using Belrevel.Lobby.Core;

namespace Belrevel.Lobby.View.LANTATRA
{
    /// <summary>
    /// Interaction logic for EditVolumePopup.xaml
    /// </summary>
    public partial class EditVolumePopup : Window
    {
        /// <summary>
        /// True once the close button has done the cleanup, so Window_Deactivated, which closing
        /// can raise, skips a second save and close.
        /// </summary>
        private Boolean isCloseByButton = false;
        public EditVolumePopup()
        {
            InitializeComponent();
            this.ShowInTaskbar = false;

            // Setting the sliders can raise their ValueChanged handlers; Owner is not yet set
            // inside the constructor, so those handlers only redraw icons and write the same value
            // back.
            this.sliderSound.Value = SettingConfigurations.SoundVolume;
            this.sliderMusic.Value = SettingConfigurations.MusicVolume;

            // Any volume above 0 shows the on icon; exactly 0 shows the off icon.
            if (sliderSound.Value > 0)
            {
                imgSoundOn.Visibility = Visibility.Visible;
                imgSoundOff.Visibility = Visibility.Hidden;
            }
            else {
                imgSoundOn.Visibility = Visibility.Hidden;
                imgSoundOff.Visibility = Visibility.Visible;
            }

            if (sliderMusic.Value > 0)
            {
                imgVolumeOn.Visibility = Visibility.Visible;
                imgVolumeOff.Visibility = Visibility.Hidden;
            }
            else {
                imgVolumeOn.Visibility = Visibility.Hidden;
                imgVolumeOff.Visibility = Visibility.Visible;
            }
        }

      

        /// <summary>
        /// Restores the owner to full opacity and focus, asks a LobbyWindow owner to dismiss its
        /// popup, then saves both volumes before closing.
        /// </summary>
        private void btnClose_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            isCloseByButton = true;
            if (this.Owner != null){
                this.Owner.Opacity = 1;
                this.Owner.Activate();

                if (this.Owner is LobbyWindow)
                {
                    (this.Owner as LobbyWindow).DismissPopup();
                }
            }

            SaveVolumeToAppConfig();
            this.Close();
        }

        /// <summary>
        /// Keeps the icon, the stored setting and the lobby's sound channel (false) in step with
        /// the slider; it also runs when code assigns sliderSound.Value, as the icon handlers do.
        /// </summary>
        private void sliderSound_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            Slider slider = sender as Slider;
            if (slider != null)
            {
                var value = slider.Value;
                if(value>0){
                    imgSoundOn.Visibility = Visibility.Visible;
                    imgSoundOff.Visibility = Visibility.Hidden;
                }
                else{
                    imgSoundOn.Visibility = Visibility.Hidden;
                    imgSoundOff.Visibility = Visibility.Visible;
                }
                SettingConfigurations.SoundVolume = value;

                if (this.Owner != null)
                {
                    (this.Owner as LobbyWindow).ChangeBackgroundVolume(false, value);
                }
            }
        }

        /// <summary>
        /// Same as the sound slider, for the music channel (true).
        /// </summary>
        private void sliderMusic_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            Slider slider = sender as Slider;
            if (slider != null)
            {
                var value = slider.Value;
                if(value>0){
                    imgVolumeOn.Visibility = Visibility.Visible;
                    imgVolumeOff.Visibility = Visibility.Hidden;
                }
                else{
                    imgVolumeOn.Visibility = Visibility.Hidden;
                    imgVolumeOff.Visibility = Visibility.Visible;
                }
                SettingConfigurations.MusicVolume = value;

                if (this.Owner != null)
                {
                    (this.Owner as LobbyWindow).ChangeBackgroundVolume(true, value);
                }
            }
        }

        /// <summary>
        /// Both values go to the appSettings section under MusicVolume and SoundVolume as their
        /// ToString text, which follows the current culture.
        /// </summary>
        private void SaveVolumeToAppConfig()
        {
            SettingConfigurations.SaveToConfig("appSettings", "MusicVolume", SettingConfigurations.MusicVolume.ToString());
            SettingConfigurations.SaveToConfig("appSettings", "SoundVolume", SettingConfigurations.SoundVolume.ToString());
        }

        /// <summary>
        /// Mutes music: tells the lobby, then zeroes the setting and slider; the slider assignment
        /// raises sliderMusic_ValueChanged, which sends 0 again if the value changed.
        /// </summary>
        private void imgVolumeOn_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            (this.Owner as LobbyWindow).ChangeBackgroundVolume(true, value: 0);
            SettingConfigurations.MusicVolume = 0;
            sliderMusic.Value = 0;
            imgVolumeOn.Visibility = Visibility.Hidden;
            imgVolumeOff.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Unmuting jumps to a fixed level of 5, not the level before muting; the slider assignment
        /// also runs sliderMusic_ValueChanged, so the lobby can be told the level twice.
        /// </summary>
        private void imgVolumeOff_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            SettingConfigurations.MusicVolume = 5;
            sliderMusic.Value = SettingConfigurations.MusicVolume;
            (this.Owner as LobbyWindow).ChangeBackgroundVolume(true, value: SettingConfigurations.MusicVolume);
            imgVolumeOn.Visibility = Visibility.Visible;
            imgVolumeOff.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Same pattern as the music icons, for the sound channel.
        /// </summary>
        private void imgSoundOn_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            (this.Owner as LobbyWindow).ChangeBackgroundVolume(false, value: 0);
            SettingConfigurations.SoundVolume = 0;
            sliderSound.Value = 0;
            imgSoundOn.Visibility = Visibility.Hidden;
            imgSoundOff.Visibility = Visibility.Visible;
        }

        private void imgSoundOff_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            SettingConfigurations.SoundVolume = 5;
            sliderSound.Value = SettingConfigurations.SoundVolume;
            (this.Owner as LobbyWindow).ChangeBackgroundVolume(false, value: SettingConfigurations.SoundVolume);
            imgSoundOn.Visibility = Visibility.Visible;
            imgSoundOff.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Clicking away from the popup counts as closing it: the owner restore, dismiss and save
        /// run here unless the close button already did them.
        /// </summary>
        private void Window_Deactivated(object sender, EventArgs e)
        {
            if (!isCloseByButton)
            {
                if (this.Owner != null)
                {
                    this.Owner.Activate();
                    this.Owner.Opacity = 1;

                    if (this.Owner is LobbyWindow)
                    {
                        (this.Owner as LobbyWindow).DismissPopup();
                    }
                }

                SaveVolumeToAppConfig();
                this.Close();
            }
        }
    }
}
