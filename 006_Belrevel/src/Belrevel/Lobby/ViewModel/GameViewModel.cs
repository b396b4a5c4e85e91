/*
 * Bindable state for the lobby's game view, built on MvvmLight's ViewModelBase. Each setter stores
 * its value and raises PropertyChanged so WPF bindings refresh. The WindowHeight and WindowWidth
 * setters also derive GameImageHeight and GameImageWidth from the new size and SelectedGroup, and
 * they give larger images when the group contains StaticData.Live. Callers therefore need to set
 * SelectedGroup first, and the derived image sizes only change through these two setters.
 * LogoImagePath is read straight from Setting rather than stored here.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using GalaSoft.MvvmLight;
using Belrevel.Lobby.Model;
using Belrevel.LobbyService;

namespace Belrevel.Lobby.ViewModel
{
    public class GameViewModel : ViewModelBase
    {
       
        /// <summary>
        /// Created up front so bindings to Games find a model before anything assigns one.
        /// </summary>
        GameListModel _games = new GameListModel();

        double fontSizeLocal = 30;
        double announcementLength;
        double mainWidth;
        /// <summary>
        /// Two preset volume-popup sizes: 350 by 450 and a larger 400 by 500. Callers can change
        /// either pair through its property.
        /// </summary>
        double heightvolume = 450;
        double widthVolume = 350;
        double heightVolumeBigger = 500;
        double widthVolumeBigger = 400;

        IList<string> menus;

        string balance;
        string errorMessageLogin;
        string selectedGroup;

        double gameImageHeight;
        /// <summary>
        /// Stored independently of WindowHeight and WindowWidth; setting WindowSize does not
        /// recompute any image size.
        /// </summary>
        Size windowSize;
        double gameImageWidth;
        double windowHeight;
        double windowWidth;
        Visibility errorVisibility;

        string imageAnnouncementPath;

        public GameListModel Games
        {
            get => _games;
            set
            {
                _games = value;
                // The lambda overload takes the property name from the expression, so renaming a
                // property keeps its notification in step.
                RaisePropertyChanged(() => Games);
            }
        }

        public void GetGame()
        {
           
        }

        public double FontSizeLocal
        {
            get => fontSizeLocal;
            set
            {
                fontSizeLocal = value;
                RaisePropertyChanged(() => FontSizeLocal);
            }
        }

       

        public double AnnouncementLength
        {
            get => announcementLength;
            set
            {
                announcementLength = value;
                RaisePropertyChanged(() => AnnouncementLength);
            }
        }

        public double MainWidth
        {
            get => mainWidth;
            set
            {
                mainWidth = value;
                RaisePropertyChanged(() => MainWidth);
            }
        }


        public double HeightVolume
        {
            get => heightvolume;
            set
            {
                heightvolume = value;
                RaisePropertyChanged(() => HeightVolume);
            }
        }


        public double WidthVolume
        {
            get => widthVolume;
            set
            {
                widthVolume = value;
                RaisePropertyChanged(() => WidthVolume);
            }
        }

        public double HeightVolumeBigger
        {
            get => heightVolumeBigger;
            set
            {
                heightVolumeBigger = value;
                RaisePropertyChanged(() => HeightVolumeBigger);
            }
        }


        public double WidthVolumeBigger
        {
            get => widthVolumeBigger;
            set
            {
                widthVolumeBigger = value;
                RaisePropertyChanged(() => WidthVolumeBigger);
            }
        }


        public IList<string> Menus
        {
            get => menus;
            set
            {
                menus = value;
                RaisePropertyChanged(() => Menus);
            }
        }

        public string Balance
        {
            get => balance;
            set
            {
                balance = value;
                RaisePropertyChanged(() => Balance);
            }
        }

        public string ErrorMessageLogin
        {
            get => errorMessageLogin;
            set
            {
                errorMessageLogin = value;
                RaisePropertyChanged(() => ErrorMessageLogin);
            }
        }


        /// <summary>
        /// Image sizes are not recomputed until WindowHeight or WindowWidth is set again, so set
        /// the group before the window size.
        /// </summary>
        public string SelectedGroup
        {
            get => selectedGroup;
            set
            {
                selectedGroup = value;
                RaisePropertyChanged(() => SelectedGroup);
            }
        }

        public double GameImageHeight
        {
            get => gameImageHeight;
            set
            {
                gameImageHeight = value;
                RaisePropertyChanged(() => GameImageHeight);
            }
        }

        public Size WindowSize
        {
            get => windowSize;
            set
            {
                windowSize = value;
                RaisePropertyChanged(() => WindowSize);
            }
        }

        public double GameImageWidth
        {
            get => gameImageWidth;
            set
            {
                gameImageWidth = value;
                RaisePropertyChanged(() => GameImageWidth);
            }
        }

        /// <summary>
        /// With a null or empty SelectedGroup the height is stored, but no image height is derived
        /// and no WindowHeight change is raised. Bindings then keep the old value until a later set
        /// with a group present.
        /// </summary>
        public double WindowHeight
        {
            get => windowHeight;
            set
            {
                windowHeight = value;
                if (!string.IsNullOrEmpty(SelectedGroup))
                {
                    if (SelectedGroup.Contains(StaticData.Live))
                    {
                        // The cap starts just above 800. A height of 800 gives 320 through the
                        // percentage branch, while 801 jumps to 550.
                        if (windowHeight > 800)
                        {
                            GameImageHeight = 550;
                        }
                        else
                        {
                            // For example, a height of 700 gives 700 * 40 / 100 = 280.
                            GameImageHeight = windowHeight * 40 / 100;
                        }
                    }
                    else
                    {
                        // Non-Live groups use a smaller share. A height of 700 gives 154, with no
                        // cap at any height.
                        GameImageHeight = windowHeight * 22 / 100;
                    }

                    RaisePropertyChanged(() => WindowHeight);
                }

               

            }
        }

        /// <summary>
        /// Unlike WindowHeight, the WindowWidth change is raised even when no group is selected;
        /// only the image width is skipped then.
        /// </summary>
        public double WindowWidth
        {
            get => windowWidth;
            set
            {
                windowWidth = value;
                
                if(!string.IsNullOrEmpty(SelectedGroup))
                {
                    if (SelectedGroup.Contains(StaticData.Live))
                    {
                        // Exact double comparison against two known widths. Any other value, such
                        // as 651 or 1920, falls into the last branch and gets the largest image
                        // (400 for Live).
                        if (windowWidth == 650)
                        {
                            GameImageWidth = 150;
                        }
                        else if (windowWidth == 1050)
                        {
                            GameImageWidth = 220;
                        }
                        else
                        {
                            GameImageWidth = 400;
                        }
                    }
                    else
                    {
                        // The same width breakpoints give smaller non-Live images: 650 gives 80,
                        // 1050 gives 125, and any other width gives 190.
                        if (windowWidth == 650)
                        {
                            GameImageWidth = 80;
                        }
                        else if (windowWidth == 1050)
                        {
                            GameImageWidth = 125;
                        }
                        else
                        {
                            GameImageWidth = 190;
                        }
                    }
                }
               
                RaisePropertyChanged(() => WindowWidth);
            }
        }

        /// <summary>
        /// The field is never initialized, so it starts as Visibility.Visible, the enum's zero
        /// value, until a caller sets it.
        /// </summary>
        public Visibility ErrorVisibility
        {
            get => errorVisibility;
            set
            {
                errorVisibility = value;
                RaisePropertyChanged(() => ErrorVisibility);
            }
        }

        public string ImageAnnouncementPath
        {
            get => imageAnnouncementPath;
            set
            {
                imageAnnouncementPath = value;
                RaisePropertyChanged(() => ImageAnnouncementPath);
            }
        }

        /// <summary>
        /// Has no setter and raises no PropertyChanged, so a binding sees a change in
        /// Setting.LogoImagePath only when it reads the property again.
        /// </summary>
        public string LogoImagePath
        {
            get => Setting.LogoImagePath;
        }
    }
}
