/*
 * Provides a title bar's help command, created on first read and reused afterwards.
 */
using Telnorex.Commons;
using System.Windows.Input;
using Xamarin.Forms;

namespace Telnorex.ViewModels
{
    public class TitleBarViewModel : BaseViewModel
    {
        #region Fields
        ICommand _displayHelpCommand;
        #endregion

        #region Constructor
        public TitleBarViewModel(INavigation navigation) : base(navigation)
        {
        }
        #endregion

        #region Properties
        public ICommand DisplayHelpCommand
        {
            get
            {
                // The null-coalescing assignment builds the RelayCommand once, so bindings that
                // read the property more than once share a single instance.
                _displayHelpCommand = _displayHelpCommand ?? new RelayCommand(DoDisplayHelpCommand);
                return _displayHelpCommand;
            }
        }
        #endregion

        #region Methods
        private void DoDisplayHelpCommand(object param)
        {
        }
        #endregion
    }
}
