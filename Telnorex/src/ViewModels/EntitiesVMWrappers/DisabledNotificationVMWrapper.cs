/*
 * Wraps one notification row for binding. Each setter stores its value and raises a change event.
 * Setting IsDisabled also maps the whole wrapper to a NotificationEntity and saves it through
 * DatabaseManagerService.
 */
using Telnorex.Commons;
using Telnorex.DataAccess.Databases.Entities;
using Telnorex.Services;
using System;

namespace Telnorex.ViewModels.EntitiesVMWrappers
{
    public class DisabledNotificationVMWrapper : BaseRaiseEvent
    {
        private readonly DatabaseManagerService _databaseManagerService;

        #region Constructor
        public DisabledNotificationVMWrapper()
        {
            _databaseManagerService = new DatabaseManagerService();
        }
        #endregion

        #region Fields
        private string _text;
        private int _id;
        private bool _isDisabled;
        private DateTime _timestamp;
        private bool _isRead;
        private int _idAdvice;
        #endregion

        #region Properties
        public string Text
        {
            get { return _text; }
            set
            {
                _text = value;
                RaisePropertyChanged(nameof(Text));
            }
        }
        public int Id
        {
            get { return _id; }
            set
            {
                _id = value;
                RaisePropertyChanged(nameof(Id));
            }
        }
        public bool IsDisabled
        {
            get { return _isDisabled; }
            set
            {
                _isDisabled = value;
                RaisePropertyChanged(nameof(IsDisabled));
                // Runs on every assignment, even one with an unchanged value. The write maps the
                // fields as they stand at that moment, so fields assigned after IsDisabled are
                // left out of that write.
                UpdateNotification();
            }
        }

        public void UpdateNotification()
        {
            // The mapping reads this wrapper's current property values, so the saved entity
            // mirrors whatever Id, Text and flags are set now.
            _databaseManagerService.UpdateNotification(MapperSingleton.Instance.Map<DisabledNotificationVMWrapper, NotificationEntity>(this));
        }

        public DateTime Timestamp
        {
            get { return _timestamp; }
            set
            {
                _timestamp = value;
                RaisePropertyChanged(nameof(Timestamp));
            }
        }
        public bool IsRead
        {
            get { return _isRead; }
            set
            {
                _isRead = value;
                RaisePropertyChanged(nameof(IsRead));
            }
        }
        public int IdAdvice
        {
            get { return _idAdvice; }
            set
            {
                _idAdvice = value;
                RaisePropertyChanged(nameof(IdAdvice));
            }
        }
        #endregion
    }
}
