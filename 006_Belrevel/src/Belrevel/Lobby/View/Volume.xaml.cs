/*
 * Draws the lobby's sound and music volume bars and owns the media players they control. Each bar
 * is an image whose OpacityMask is rebuilt by SetOpacityMask, the one place in this control that
 * writes a volume into SettingConfigurations and onto the players; the constructor, step buttons,
 * clicks and drags all go through it. The image's Tag picks the channel. Mute buttons only toggle
 * IsMuted, and the background music loops by rewinding when it ends.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Belrevel.Lobby.Core;
using Belrevel.Lobby.Model;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.ComponentModel;
using Belrevel.Lobby.ViewModel;

namespace Belrevel.Lobby.View
{
    /// <summary>
    /// Interaction logic for Volume.xaml
    /// </summary>
    public partial class Volume : UserControl
    {
        /// <summary>
        /// Static, so handlers attached once hear the close button of every Volume instance; raised
        /// with the button as sender.
        /// </summary>
        public static event RoutedEventHandler CloseVolumeClick;
        

        public Volume()
        {
            InitializeComponent();

            // Redraws both bars from the stored volumes; passing the volume as offset skips the
            // click-position path, so pointX 0 is ignored here.
            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                SetOpacityMask(imgMusicBlack, 0, SettingConfigurations.MusicVolume);
                SetOpacityMask(imgSoundBlack, 0, SettingConfigurations.SoundVolume);
            }
        }
       
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            if (CloseVolumeClick != null) {

                CloseVolumeClick(sender, e);
            }
        }
        
        /// <summary>
        /// Toggles each click player independently, so they stay in step only while all four start
        /// with the same mute state; the mute icon follows the section-click player.
        /// </summary>
        private void btnSoundVolumeMute_Click(object sender, RoutedEventArgs e)
        {
            meSelectSectionClick.IsMuted = !meSelectSectionClick.IsMuted;
            meLoginClick.IsMuted = !meLoginClick.IsMuted;
            meDefaultButtonClick.IsMuted = !meDefaultButtonClick.IsMuted;
            meSelectGameClick.IsMuted = !meSelectGameClick.IsMuted;
            if (meSelectSectionClick.IsMuted) {
                imgSoundMute.Visibility = Visibility.Visible;
            }
            else {

                imgSoundMute.Visibility = Visibility.Hidden;
            }

            (Application.Current.MainWindow as MainWindow).PlaySound("");
        }

        /// <summary>
        /// Steps sound up by 0.1, capped at 1: from 0.95 the sum 1.05 exceeds 1, so 1 is used; at 1
        /// only the click sound plays.
        /// </summary>
        private void btnSoundVolumeIncrease_Click(object sender, RoutedEventArgs e)
        {
            (Application.Current.MainWindow as MainWindow).PlaySound("");
            if (SettingConfigurations.SoundVolume < 1) {
               
                if ((SettingConfigurations.SoundVolume + 0.1) > 1) {

                    SetOpacityMask(imgSoundBlack, 0, 1);
                }
                else {

                    SetOpacityMask(imgSoundBlack, 0, SettingConfigurations.SoundVolume + 0.1);
                }

            }

            
        }

        /// <summary>
        /// Below 0 it passes -1, the click-position sentinel; with pointX 0 SetOpacityMask computes
        /// round(0 / width, 2) = 0, so from 0.05 a decrease lands on exactly 0.
        /// </summary>
        private void btnSoundVolumeDecrease_Click(object sender, RoutedEventArgs e)
        {
            (Application.Current.MainWindow as MainWindow).PlaySound("");
            if (SettingConfigurations.SoundVolume > 0) {

                
                if ((SettingConfigurations.SoundVolume - 0.1) < 0) {


                    SetOpacityMask(imgSoundBlack, 0, -1);
                }
                else {

                    SetOpacityMask(imgSoundBlack, 0, SettingConfigurations.SoundVolume - 0.1);
                  
                }
            }


        }

        private void btnMusicVolumeMute_Click(object sender, RoutedEventArgs e)
        {
            (Application.Current.MainWindow as MainWindow).PlaySound("");
            // Toggles mute only; MusicVolume and the bar keep their level, so unmuting brings back
            // the previous loudness.
            meBackgroundMusic.IsMuted = !meBackgroundMusic.IsMuted;
            if (meBackgroundMusic.IsMuted)
            {
                imgMusicMute.Visibility = Visibility.Visible;
            }
            else {
                imgMusicMute.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Same 0.1 step and cap at 1 as the sound buttons, on the music bar.
        /// </summary>
        private void btnMusicVolumeIncrease_Click(object sender, RoutedEventArgs e)
        {
            (Application.Current.MainWindow as MainWindow).PlaySound("");
            if (SettingConfigurations.MusicVolume < 1) {
                
                if ((SettingConfigurations.MusicVolume + 0.1) > 1) {

                    SetOpacityMask(imgMusicBlack, 0, 1);
                }
                else {
                    SetOpacityMask(imgMusicBlack, 0 , SettingConfigurations.MusicVolume + 0.1);
                }
               
            }

        }
        /// <summary>
        /// Same floor handling as the sound decrease, on the music bar.
        /// </summary>
        private void btnMusicVolumeDecrease_Click(object sender, RoutedEventArgs e)
        {
            (Application.Current.MainWindow as MainWindow).PlaySound("");
            if (SettingConfigurations.MusicVolume > 0) {

                if ((SettingConfigurations.MusicVolume - 0.1) < 0) {


                    SetOpacityMask(imgMusicBlack, 0, -1);
                }
                else {

                    SetOpacityMask(imgMusicBlack, 0, SettingConfigurations.MusicVolume - 0.1);
                }
            }

        }

        /// <summary>
        /// Works for whichever image raises it, since SetOpacityMask picks the channel from that
        /// image's Tag; -1 makes it derive the level from the click's X position.
        /// </summary>
        private void imgMusicBlack_MouseDown(object sender, MouseButtonEventArgs e)
        {
            System.Windows.Controls.Image img = sender as System.Windows.Controls.Image;
            Point point = e.GetPosition(img);
            SetOpacityMask(img, point.X, -1);
        }

        private void imgMusicBlack_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            // Dragging with the left button held keeps updating the level as the pointer moves.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                System.Windows.Controls.Image img = sender as System.Windows.Controls.Image;
                Point point = e.GetPosition(img);
                SetOpacityMask(img, point.X, -1);
            }
        }

        /// <summary>
        /// offset -1 means compute from pointX: a click 45 px into a 150 px wide image gives
        /// round(45 / 150, 2) = 0.3.
        /// </summary>
        private void SetOpacityMask(System.Windows.Controls.Image img, double pointX, double offset = -1)
        {
            if (offset == -1)
            {
                offset = Math.Round(pointX / img.ActualWidth, 2);
            }

            // Any tag other than MusicVolume sets the sound volume on all four click players.
            if (img.Tag.ToString().Equals("MusicVolume"))
            {
                SettingConfigurations.MusicVolume = offset;
                meBackgroundMusic.Volume = offset;
            }
            else
            {
                SettingConfigurations.SoundVolume = offset;
                meSelectSectionClick.Volume = meLoginClick.Volume = meDefaultButtonClick.Volume = meSelectGameClick.Volume = offset;
            }

            // Two stops at one offset make a hard edge across the width: transparent hides the
            // image left of it, black keeps it visible to the right, so at 0.3 the left 30% is
            // hidden.
            System.Windows.Media.LinearGradientBrush brush = new System.Windows.Media.LinearGradientBrush();
            brush.StartPoint = new System.Windows.Point(0, 0.5);
            brush.EndPoint = new System.Windows.Point(1, 0.5);
            brush.GradientStops = new System.Windows.Media.GradientStopCollection();
            brush.GradientStops.Add(new System.Windows.Media.GradientStop(System.Windows.Media.Colors.Transparent, offset));
            brush.GradientStops.Add(new System.Windows.Media.GradientStop(System.Windows.Media.Colors.Black, offset));
            img.OpacityMask = brush;
        }

        private void meBackgroundMusic_MediaEnded(object sender, RoutedEventArgs e)
        {
            // Rewinding to zero and playing again loops the background music.
            meBackgroundMusic.Position = TimeSpan.Zero;
            meBackgroundMusic.Play();
        }
    }
}
