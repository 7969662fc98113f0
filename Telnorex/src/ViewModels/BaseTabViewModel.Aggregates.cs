using System.Collections.Generic;
using Telnorex.DataAccess.Databases.Entities;

namespace Telnorex.ViewModels
{
	public partial class BaseTabViewModel
	{
		/// <summary>
		/// Aggregates loaded by Initialize: the donut rows of the household, and the combo rows of the
		/// selected source for the household and for the building (neighbours).
		/// </summary>
		private List<ConsumptionYearEntity> _donutYear;
		private List<ConsumptionMonthEntity> _donutMonth;
		private List<ConsumptionWeekEntity> _donutWeek;
		private List<ConsumptionYearEntity> _comboYear;
		private List<ConsumptionMonthEntity> _comboMonth;
		private List<ConsumptionWeekEntity> _comboWeek;
		private List<ConsumptionYearEntity> _comboYearBuilding;
		private List<ConsumptionMonthEntity> _comboMonthBuilding;
		private List<ConsumptionWeekEntity> _comboWeekBuilding;
	}
}
