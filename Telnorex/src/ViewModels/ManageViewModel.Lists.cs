/*
 * Adds to ManageViewModel two list fields, one of intrusion levels and one of disabled
 * notification groups.
 */
using System.Collections.Generic;
using Telnorex.Models;

namespace Telnorex.ViewModels
{
    public partial class ManageViewModel
    {
        private List<IntrusionLevel> _intrusionLevels;
        private List<DisabledNotificationGroup> _disabledNotificationGroups;
    }
}
