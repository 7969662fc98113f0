/*
 * Prepares the notification-management screen. It builds four fixed intrusion levels and selects
 * the one saved in Settings. It groups ignored notifications by advice category and exposes an
 * animation toggle. The constructor fills the levels, then the ignored-notification groups, then
 * reads the animation flag. Choosing a level recolours every level and writes its Id back to
 * Settings. Setting AnimationState also writes straight to Settings, so the constructor's
 * assignments re-save the values they just read. Assigning DisabledNotificationGroups keeps
 * IsListEmpty in step with whether the list has any group.
 */
using System.Collections.Generic;
using System.Linq;
using Telnorex.Commons;
using Telnorex.DataAccess.Databases.Entities;
using Telnorex.Models;
using Telnorex.Services;
using Telnorex.ViewModels.EntitiesVMWrappers;
using Xamarin.Forms;

namespace Telnorex.ViewModels
{
    public partial class ManageViewModel : BaseViewModel
    {
        /// <summary>
        /// Null until PopulateIntrusionLevels selects the saved level.
        /// </summary>
        private IntrusionLevel _selectedIntrusionLevel;
        private bool _isListEmpty;
        private bool _animationState;

        public ManageViewModel(INavigation navigation) : base(navigation)
        {
            PopulateIntrusionLevels();
            PopulateDisabledNotifications();
            // Going through the property rather than the field writes the same value back to
            // Settings and raises the change event.
            this.AnimationState = Settings.AccountAnimationSettings;
        }

        private void PopulateDisabledNotifications()
        {
            SolsatraService solsatraService = new SolsatraService();
            DatabaseManagerService databaseManagerService = new DatabaseManagerService();
            List<AdviceCategory> adviceCategories = GetAdviceCategories();
            // Only notifications flagged IsIgnored are kept; all other rows are discarded here.
            List<NotificationEntity> allDisabledNotifications = databaseManagerService.GetNotifications().Where(n => n.IsIgnored).ToList();
            List<DisabledNotificationGroup> disabledNotificationGroups = new List<DisabledNotificationGroup>();

            foreach (var adviceCategory in adviceCategories)
            {
                DisabledNotificationGroup disabledNotificationGroup = new DisabledNotificationGroup();
                // Only the first category gets the "Réactiver" header. If that category has no
                // ignored advice, its group is dropped below. For example, with categories A and B
                // where only B has ignored advices, B's header stays empty and no header is shown
                // at all.
                disabledNotificationGroup.Header = adviceCategories.IndexOf(adviceCategory) == 0 ? "Réactiver" : string.Empty;
                disabledNotificationGroup.Title = adviceCategory.CategoryName;

                foreach (var advice in adviceCategory.Advices)
                {
                    // Adds at most one entry per advice: the first ignored notification with a
                    // matching IdAdvice. Entries within a group follow the category's advice
                    // order, not the database order.
                    if (allDisabledNotifications.Any(dn => dn.IdAdvice == advice.Id))
                        disabledNotificationGroup.Add(MapperSingleton.Instance.Map<NotificationEntity, DisabledNotificationVMWrapper>(allDisabledNotifications.First(dn => dn.IdAdvice == advice.Id)));
                }
                // Categories without any ignored advice are left out of the list.
                if (disabledNotificationGroup.Count > 0)
                    disabledNotificationGroups.Add(disabledNotificationGroup);
            }

            // Assigning through the property also updates IsListEmpty.
            DisabledNotificationGroups = disabledNotificationGroups;
        }

        /// <summary>
        ///     Get the list of advices from local database
        /// </summary>
        public List<AdviceCategory> GetAdviceCategories()
        {
            // Reads the advice categories saved locally through SolsatraService and maps the
            // entities to models with the shared mapper.
            SolsatraService solsatraService = new SolsatraService();
            List<AdviceCategoryEntity> savedAdvices = solsatraService.GetSavedAdvices();
            return MapperSingleton.Instance.Map<List<AdviceCategoryEntity>, List<AdviceCategory>>(savedAdvices);
        }

        /// <summary>
        /// Build the list of intrusion levels and select the one saved in the user's preferences
        /// </summary>
        private void PopulateIntrusionLevels()
        {
            // Four levels with Ids 0 to 3, all starting grey on black text; the selected one is
            // recoloured when SelectedIntrusionLevel is set at the end.
            List<IntrusionLevel> intrusionLevels = new List<IntrusionLevel>();

            intrusionLevels.Add(new IntrusionLevel()
            {
                Id = 0,
                Text = "Niveau 0 : vous ne recevrez pas de notifications de la part d’Telnorex, mais vous avez toujours la possibilité d’accéder aux informations utiles de l’application.",
                TextColor = Color.Black,
                BackgroundColor = (Color)Application.Current.Resources["LightGrayColor"]
            });
            intrusionLevels.Add(new IntrusionLevel()
            {
                Id = 1,
                Text = "Niveau 1 : vous recevrez les notifications de base vous permettant de faire des économies d’énergie.",
                TextColor = Color.Black,
                BackgroundColor = (Color)Application.Current.Resources["LightGrayColor"]
            });
            intrusionLevels.Add(new IntrusionLevel()
            {
                Id = 2,
                Text = "Niveau 2 : vous recevrez des notifications plus détaillées vous permettant de réduire un peu plus vos consommations d’énergie.",
                TextColor = Color.Black,
                BackgroundColor = (Color)Application.Current.Resources["LightGrayColor"]
            });
            intrusionLevels.Add(new IntrusionLevel()
            {
                Id = 3,
                Text = "Niveau 3 : vous recevrez toutes les notifications permettant de réduire vos consommations d’énergie au minimum.",
                TextColor = Color.Black,
                BackgroundColor = (Color)Application.Current.Resources["LightGrayColor"]
            });

            IntrusionLevels = intrusionLevels;
            // First throws InvalidOperationException if the saved preference is not 0 to 3. The
            // assignment runs DoSelectIntrusionLevel, which recolours the list and writes the same
            // Id back to Settings.
            SelectedIntrusionLevel = IntrusionLevels.First(i => i.Id == Settings.AccountNotificationIntrusionLevelPreference);
        }

        #region ==================================================================================================== PROPERTIES

        public List<IntrusionLevel> IntrusionLevels
        {
            get => _intrusionLevels;
            set
            {
                _intrusionLevels = value;
                RaisePropertyChanged("IntrusionLevels");
            }
        }

        public IntrusionLevel SelectedIntrusionLevel
        {
            get => _selectedIntrusionLevel;
            set
            {
                _selectedIntrusionLevel = value;
                RaisePropertyChanged("SelectedIntrusionLevel");
                // Runs after the change event. It needs IntrusionLevels to be set first, and a
                // null value throws when its Id is read.
                DoSelectIntrusionLevel();
            }
        }
        private void DoSelectIntrusionLevel()
        {
            // Changes the existing IntrusionLevel objects in place instead of replacing the list.
            // The view shows the new colours only if IntrusionLevel raises its own change
            // notifications.
            foreach (var intrusionLevel in IntrusionLevels)
            {
                if (intrusionLevel.Id == SelectedIntrusionLevel.Id)
                {
                    intrusionLevel.TextColor = Color.White;
                    intrusionLevel.BackgroundColor = (Color)Application.Current.Resources["OrangeColor"];
                }
                else
                {
                    intrusionLevel.TextColor = Color.Black;
                    intrusionLevel.BackgroundColor = (Color)Application.Current.Resources["LightGrayColor"];
                }
            }

            // Each selection is saved at once; there is no separate save step.
            Settings.AccountNotificationIntrusionLevelPreference = SelectedIntrusionLevel.Id;
        }

        public List<DisabledNotificationGroup> DisabledNotificationGroups
        {
            get => _disabledNotificationGroups;
            set
            {
                _disabledNotificationGroups = value;
                RaisePropertyChanged("DisabledNotificationGroups");

                // A null list throws on Any(). An empty list sets IsListEmpty to true, and one
                // with at least one group sets it to false.
                if (_disabledNotificationGroups.Any())
                    IsListEmpty = false;
                else
                    IsListEmpty = true;
            }
        }

        /// <summary>
        ///     Indicates if Disabled Notifications List is empty
        /// </summary>
        public bool IsListEmpty
        {
            get => _isListEmpty;
            set
            {
                // Unlike the other setters, this raises the change event only when the value
                // actually changes.
                if (value != _isListEmpty)
                {
                    _isListEmpty = value;
                    RaisePropertyChanged("IsListEmpty");
                }
            }
        }

        public bool AnimationState
        {
            get => _animationState;
            set
            {
                _animationState = value;
                // Saved to Settings before the change event is raised, so any handler already sees
                // the stored value.
                Settings.AccountAnimationSettings = value;
                RaisePropertyChanged("AnimationState");
            }
        }

        #endregion


    }
}
