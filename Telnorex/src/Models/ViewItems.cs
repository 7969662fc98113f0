namespace Telnorex.Models
{
    using System.Collections.Generic;
    using Telnorex.Commons;
    using Telnorex.ViewModels.EntitiesVMWrappers;
    using Xamarin.Forms;

    /// <summary>
    /// A notification level of the settings; the colours change when the selection changes.
    /// </summary>
    public class IntrusionLevel : BaseRaiseEvent
    {
        private Color _textColor;
        private Color _backgroundColor;

        public int Id { get; set; }
        public string Text { get; set; }

        public Color TextColor
        {
            get => _textColor;
            set
            {
                _textColor = value;
                RaisePropertyChanged(nameof(TextColor));
            }
        }

        public Color BackgroundColor
        {
            get => _backgroundColor;
            set
            {
                _backgroundColor = value;
                RaisePropertyChanged(nameof(BackgroundColor));
            }
        }
    }

    /// <summary>
    /// The muted notifications of one advice category, as a group of the list.
    /// </summary>
    public class DisabledNotificationGroup : List<DisabledNotificationVMWrapper>
    {
        public string Header { get; set; }
        public string Title { get; set; }
    }

    /// <summary>
    /// A period tab (year, month, week) of the consumption screens.
    /// </summary>
    public class ConsumptionTabItem : BaseRaiseEvent
    {
        private bool _isOpenned;

        public string Name { get; set; }
        public string ChartType { get; set; }

        public bool IsOpenned
        {
            get => _isOpenned;
            set
            {
                _isOpenned = value;
                RaisePropertyChanged(nameof(IsOpenned));
            }
        }
    }

    public class Weather
    {
        public string Temperature { get; set; }
        public string Image { get; set; }
        public string Title { get; set; }
    }

    /// <summary>
    /// Tomorrow's morning and afternoon weather; both are there from the start.
    /// </summary>
    public class ForeCaseWeather
    {
        public Weather MorningWeather { get; set; } = new Weather();
        public Weather AfternoonWeather { get; set; } = new Weather();
    }

    public class RoomTemperature
    {
        public string Name { get; set; }
        public string Temperature { get; set; }
    }
}
