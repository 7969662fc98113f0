/*
 * Backs an advices screen. GetSolsatraData reads the locally stored advice categories through
 * SolsatraService and maps the entities to models with the shared mapper. The refresh command runs
 * a remote fetch, then calls the grid-building callback that the view passed in. Selecting an
 * advice opens a preview popup. IsBusy is set for the length of a refresh.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Telnorex.Commons;
using Telnorex.DataAccess.Databases.Entities;
using Telnorex.DataAccess.Interfaces;
using Telnorex.Models;
using Telnorex.Services;
using Telnorex.Views;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Forms;

namespace Telnorex.ViewModels
{
    public class AdvicesViewModel : BaseViewModel
    {
        /// <summary>
        /// This is supplied by the owning view and runs after every refresh, whether the fetch
        /// succeeded or failed.
        /// </summary>
        private readonly Action _buildGridContent;

        private ICommand _selectAdviceCommand;
        private ICommand _refreshCommand;

        private bool _isBusy;
        private bool _isLoading;


        public AdvicesViewModel(INavigation navigation, Action buildGridContent) : base(navigation)
        {
            _buildGridContent = buildGridContent;
        }

        /// <summary>
        /// Reads only what is already saved and makes no remote call, so it can be used offline.
        /// </summary>
        public List<AdviceCategory> GetSolsatraData()
        {
            var solsatra = new SolsatraService();
            var listDataAcess = solsatra.GetSavedAdvices();
            return MapperSingleton.Instance.Map<List<AdviceCategoryEntity>, List<AdviceCategory>>(listDataAcess);
        }

        public ICommand SelectAdviceCommand
        {
            get
            {
                // The command is created on first access and cached, so every binding shares one
                // instance.
                _selectAdviceCommand = _selectAdviceCommand ?? new RelayCommand(DoSelectAdviceCommand);
                return _selectAdviceCommand;
            }
        }

        /// <summary>
        /// The `as` cast makes a parameter that is not an Advice reach the popup as null.
        /// </summary>
        private async void DoSelectAdviceCommand(object param)
        {
            await Navigation.PushPopupAsync(new PreviewAdvicePopup(param as Advice));
        }

        public ICommand RefreshCommand
        {
            get { return _refreshCommand ?? (_refreshCommand = new Command(DoRefreshCommand)); }
        }

        private async void DoRefreshCommand(object param)
        {
            // This is set before the await so the busy state is visible while the fetch runs. It
            // is cleared only after the grid is rebuilt.
            IsBusy = true;
            // The grid is rebuilt once the remote fetch ends; a failed fetch (no network, an
            // error status) is logged and the stored advices are shown again.
            try
            {
                await new SolsatraService().GetAdvices();
            }
            catch (Exception e)
            {
                DependencyService.Get<ILogService>().WriteLog(e.ToString());
            }
            _buildGridContent();
            IsBusy = false;
        }

        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                // Setting an unchanged value raises no change event, while IsLoading raises one on
                // every set.
                if (value != _isBusy)
                {
                    _isBusy = value;
                    RaisePropertyChanged("IsBusy");
                }
            }
        }

        public bool IsLoading
        {
            get { return _isLoading; }
            set
            {
                _isLoading = value;
                RaisePropertyChanged("IsLoading");
            }
        }
    }
}
