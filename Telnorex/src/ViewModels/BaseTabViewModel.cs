/*
 * Backs a tabbed consumption screen that draws either a donut chart or a combo chart for a year, a
 * month or a week, and pushes the finished chart content to a hybrid web view through
 * MessagingCenter. Initialize loads saved aggregates from SolsatraService and may scale them to
 * euros with the profile prices. It then either redraws the current tab or waits for the
 * background aggregation to post a FinishLoading message. Selecting a tab runs
 * DoSelectedPeriodCommand, which stores the index in SelectedTab before GenerateDonutChartData or
 * GenerateComboChartData switch on it. The combo path sets SelectedPeriode for the highlighted
 * bar, and that setter runs CalculatePerformance to fill the same comparison properties that the
 * donut path fills from stored sensor values.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows.Input;
using Telnorex.Commons;
using Telnorex.CustomControls;
using Telnorex.DataAccess.Databases.Entities;
using Telnorex.DataAccess.Interfaces;
using Telnorex.Models;
using Telnorex.Services;
using Telnorex.Views;
using Xamarin.Forms;

namespace Telnorex.ViewModels
{
	public partial class BaseTabViewModel : BaseViewModel
	{
		private readonly MyHybridWebView _hybridWebView;
		/// <summary>
		/// Holds "Donut" for the donut path; any other value sends Initialize and GetSolsatraData
		/// down the combo path.
		/// </summary>
		private string _chartType;
		private readonly InfoPopupManagement _infoPopup;
		private readonly SolsatraService _solsatraService;
		private readonly StringFromHtmlFileService _stringFromHtmlFileService;
		/// <summary>
		/// Sentence endings for the comparison text, one per tab: year, month, week.
		/// </summary>
		private const string QueLanneeDerniere = "l'année dernière.";
		private const string QueLeMoisDernier = "le mois dernier.";
		private const string QueLaSemaineDerniere = "la semaine dernière.";
		/// <summary>
		/// Internal source name derived from SelectedSource and passed to every combo aggregate
		/// load; it stays unset until SelectedSource is first assigned.
		/// </summary>
		private string _sourceType;
		/// <summary>
		/// Last tab index picked by the user, so a reload through Initialize redraws the same tab
		/// rather than falling back to the year tab.
		/// </summary>
		private int _indexTab;
		/// <summary>
		/// Static, so every instance of this view model reads and changes the same kWh/euro choice.
		/// </summary>
		public static bool IsGraphEuro;
		/// <summary>
		/// Blue marks a positive comparison percentage and orange marks zero or a negative one, in
		/// both the donut and combo code.
		/// </summary>
		private Color _colorOrange;
		private Color _colorBlue;

		/// <summary>
		/// Starts on tab 0 with the year tab open, so _indexTab, SelectedTab's default of 0 and the
		/// IsOpenned flags all agree before the first Initialize.
		/// </summary>
		public BaseTabViewModel(INavigation navigation, MyHybridWebView hybridWebView, string chartType) : base(navigation)
		{
			_hybridWebView = hybridWebView;
			_chartType = chartType;
			_solsatraService = new SolsatraService();
			_stringFromHtmlFileService = new StringFromHtmlFileService();

			_indexTab = 0;

			_infoPopup = new InfoPopupManagement(navigation, "Attention : les coûts d'énergie sont présentés à titre indicatif et sont calculés sur la base des tarifs entrés dans la page Profil. Ils peuvent ne pas correspondre exactement à votre facture d'énergie.");

			// Tab positions matter: index 0 is read as the year, 1 as the month and anything else
			// as the week by every switch on SelectedTab below.
			Tabs = new ObservableCollection<ConsumptionTabItem>
			{
				new ConsumptionTabItem
				{
					Name = "Année", IsOpenned = true, ChartType = chartType
				},
				new ConsumptionTabItem
				{
					Name = "Mois", IsOpenned = false, ChartType = chartType
				},
				new ConsumptionTabItem
				{
					Name = "Semaine", IsOpenned = false, ChartType = chartType
				}
			};

			_colorOrange = (Color)Application.Current.Resources["OrangeColor"];
			_colorBlue = (Color)Application.Current.Resources["BlueColor"];
		}

		/// <summary>
		/// Only the donut variant reloads when the page appears; within this class the combo
		/// variant reloads when SelectedSource or the unit changes.
		/// </summary>
		public void OnAppearing()
		{
			if (IsChartDonut())
			{
				Initialize();
			}
		}

		/// <summary>
		/// Reloads the stored aggregates on every call, so any earlier euro scaling is discarded
		/// before ConvertDonutToEuro or ConvertComboToEuro runs again. That is why the unit command
		/// can switch back to kWh simply by calling this method.
		/// </summary>
		public void Initialize()
		{
			if (IsChartDonut())
			{
				_donutYear = _solsatraService.GetSavedDonutYearAggregate();
				// ToList forces the lambda to run over every item and the resulting list is
				// discarded; without it the clamping would never execute. Negative Value and Total
				// become 0, so a Total of -3.2 is drawn as 0.
				_donutYear.Select(a =>
				{
					a.Value = a.Value < 0 ? 0 : a.Value;
					a.Total = a.Total < 0 ? 0 : a.Total;
					return a;
				}).ToList();
				_donutMonth = _solsatraService.GetSavedDonutMonthAggregate();
				_donutMonth.Select(a =>
				{
					a.Value = a.Value < 0 ? 0 : a.Value;
					a.Total = a.Total < 0 ? 0 : a.Total;
					return a;
				}).ToList();
				_donutWeek = _solsatraService.GetSavedDonutWeekAggregate();
				_donutWeek.Select(a =>
				{
					a.Value = a.Value < 0 ? 0 : a.Value;
					a.Total = a.Total < 0 ? 0 : a.Total;
					return a;
				}).ToList();

				// Cached aggregates are drawn if the last download is at most two days old. Older
				// data waits for a running download; with none running, it is drawn as it is.
				if (Settings.DateTimeDownloadAggregated >= DateTime.Now.AddDays(-2) || !Constants.IsServiceAggregatedRunning)
				{
					if (IsGraphEuro)
					{
						ConvertDonutToEuro();
					}
					DoSelectedPeriodCommand(_indexTab.ToString());
				}
				else
				{
					RegisterWaitingForData();
				}
			}
			else
			{
				// Each of the six combo sets is filtered by _sourceType; the building sets supply
				// the neighbours' series.
				_comboYearBuilding = _solsatraService.GetSavedComboYearBuildingAggregate(_sourceType);
				_comboMonthBuilding = _solsatraService.GetSavedComboMonthBuildingAggregate(_sourceType);
				_comboWeekBuilding = _solsatraService.GetSavedComboWeekBuildingAggregate(_sourceType);
				_comboYear = _solsatraService.GetSavedComboYearAggregate(_sourceType);
				_comboMonth = _solsatraService.GetSavedComboMonthAggregate(_sourceType);
				_comboWeek = _solsatraService.GetSavedComboWeekAggregate(_sourceType);

				if (Settings.DateTimeDownloadAggregated >= DateTime.Now.AddDays(-2) || !Constants.IsServiceAggregatedRunning)
				{
					if (IsGraphEuro)
					{
						ConvertComboToEuro();
					}
					DoSelectedPeriodCommand(_indexTab.ToString());
				}
				else
				{
					RegisterWaitingForData();
				}
			}
		}

		/// <summary>
		/// Multiplies each donut entry by a price, with heating and hot water using the urban price
		/// and everything else using the energy price. It scales the loaded lists in place, so it
		/// must run only once per reload, as Initialize does.
		/// </summary>
		private void ConvertDonutToEuro()
		{
			var energyPrice = Settings.AccountEnergySettings;
			var urbanPrice = Settings.AccountUrbanSettings;
			foreach (var entity in _donutYear)
			{
				if (entity.Name == "power_heating" || entity.Name == "power_hotwater")
				{
					// Rounded to two decimals: a Total of 123.456 with a price of 0.2 gives
					// 24.6912, which is stored as 24.69.
					entity.Total = Math.Round(entity.Total * urbanPrice, 2);
					entity.Value = Math.Round(entity.Value * urbanPrice, 2);
				}
				else
				{
					entity.Total = Math.Round(entity.Total * energyPrice, 2);
					entity.Value = Math.Round(entity.Value * energyPrice, 2);
				}
			}

			foreach (var entity in _donutMonth)
			{
				if (entity.Name == "power_heating" || entity.Name == "power_hotwater")
				{
					entity.Total = Math.Round(entity.Total * urbanPrice, 2);
					entity.Value = Math.Round(entity.Value * urbanPrice, 2);
				}
				else
				{
					entity.Total = Math.Round(entity.Total * energyPrice, 2);
					entity.Value = Math.Round(entity.Value * energyPrice, 2);
				}
			}

			foreach (var entity in _donutWeek)
			{
				if (entity.Name == "power_heating" || entity.Name == "power_hotwater")
				{
					entity.Total = Math.Round(entity.Total * urbanPrice, 2);
					entity.Value = Math.Round(entity.Value * urbanPrice, 2);
				}
				else
				{
					entity.Total = Math.Round(entity.Total * energyPrice, 2);
					entity.Value = Math.Round(entity.Value * energyPrice, 2);
				}
			}
		}

		/// <summary>
		/// Same pricing rule as ConvertDonutToEuro, extended to the six combo sets, and likewise it
		/// must run only once after each reload.
		/// </summary>
		private void ConvertComboToEuro()
		{
			var energyPrice = Settings.AccountEnergySettings;
			var urbanPrice = Settings.AccountUrbanSettings;
			foreach (var entity in _comboYear)
			{
				if (entity.Name == "power_heating" || entity.Name == "power_hotwater")
				{
					entity.Total = Math.Round(entity.Total * urbanPrice, 2);
					entity.Value = Math.Round(entity.Value * urbanPrice, 2);
				}
				else
				{
					entity.Total = Math.Round(entity.Total * energyPrice, 2);
					entity.Value = Math.Round(entity.Value * energyPrice, 2);
				}
			}

			foreach (var entity in _comboMonth)
			{
				if (entity.Name == "power_heating" || entity.Name == "power_hotwater")
				{
					entity.Total = Math.Round(entity.Total * urbanPrice, 2);
					entity.Value = Math.Round(entity.Value * urbanPrice, 2);
				}
				else
				{
					entity.Total = Math.Round(entity.Total * energyPrice, 2);
					entity.Value = Math.Round(entity.Value * energyPrice, 2);
				}
			}

			foreach (var entity in _comboWeek)
			{
				if (entity.Name == "power_heating" || entity.Name == "power_hotwater")
				{
					entity.Total = Math.Round(entity.Total * urbanPrice, 2);
					entity.Value = Math.Round(entity.Value * urbanPrice, 2);
				}
				else
				{
					entity.Total = Math.Round(entity.Total * energyPrice, 2);
					entity.Value = Math.Round(entity.Value * energyPrice, 2);
				}
			}

			// The building sets name heating and hot water differently from the user's own sets,
			// so they need their own pair of name checks to get the urban price.
			foreach (var entity in _comboYearBuilding)
			{
				if (entity.Name == "data_consommation_voisins_heating" || entity.Name == "data_consommation_voisins_hotwater")
				{
					entity.Total = Math.Round(entity.Total * urbanPrice, 2);
					entity.Value = Math.Round(entity.Value * urbanPrice, 2);
				}
				else
				{
					entity.Total = Math.Round(entity.Total * energyPrice, 2);
					entity.Value = Math.Round(entity.Value * energyPrice, 2);
				}
			}

			foreach (var entity in _comboMonthBuilding)
			{
				if (entity.Name == "data_consommation_voisins_heating" || entity.Name == "data_consommation_voisins_hotwater")
				{
					entity.Total = Math.Round(entity.Total * urbanPrice, 2);
					entity.Value = Math.Round(entity.Value * urbanPrice, 2);
				}
				else
				{
					entity.Total = Math.Round(entity.Total * energyPrice, 2);
					entity.Value = Math.Round(entity.Value * energyPrice, 2);
				}
			}

			foreach (var entity in _comboWeekBuilding)
			{
				if (entity.Name == "data_consommation_voisins_heating" || entity.Name == "data_consommation_voisins_hotwater")
				{
					entity.Total = Math.Round(entity.Total * urbanPrice, 2);
					entity.Value = Math.Round(entity.Value * urbanPrice, 2);
				}
				else
				{
					entity.Total = Math.Round(entity.Total * energyPrice, 2);
					entity.Value = Math.Round(entity.Value * energyPrice, 2);
				}
			}
		}

		/// <summary>
		/// Entered only after Initialize found the saved data older than two days while the
		/// aggregation service was running. If the service stopped in between, Initialize runs
		/// again and now takes its drawing branch, so the two methods do not loop.
		/// </summary>
		private void RegisterWaitingForData()
		{
			if (Constants.IsServiceAggregatedRunning)
			{
				IsLoading = true;
				// Only a "FinishLoading" message sent with "Consumption" as sender and a true
				// argument clears the spinner, ends this wait and reloads. A false argument leaves
				// IsLoading set, so GetSolsatraData stays blocked.
				MessagingCenter.Subscribe<string, bool>(this, "FinishLoading", (sender, args) =>
				{
					if (sender != "Consumption")
					{
						return;
					}

					if (args)
					{
						MessagingCenter.Unsubscribe<string, bool>(this, "FinishLoading");
						IsLoading = false;
						Initialize();
					}
				});
			}
			else
			{
				Initialize();
			}
		}

		private bool IsChartDonut()
		{
			return _chartType == "Donut";
		}

		private bool IsChartCombo()
		{
			return _chartType == "Combo";
		}

		private bool IsChartArea()
		{
			return _chartType == "Area";
		}

		#region Properties

		public ObservableCollection<ConsumptionTabItem> Tabs
		{
			get => _tabs;
			set
			{
				_tabs = value;
				RaisePropertyChanged("Tabs");
			}
		}

		private ObservableCollection<ConsumptionTabItem> _tabs;
		
		/// <summary>
		/// Read by both chart generators and by CalculatePerformance, so it must hold the new tab
		/// index before any of them runs.
		/// </summary>
		public int SelectedTab
		{
			get => _selectedTab;
			set
			{
				_selectedTab = value;
				RaisePropertyChanged("SelectedTab");
			}
		}

		private int _selectedTab;

		/// <summary>
		/// While true, tab selection skips chart generation. GenerateComboChartData sets it back to
		/// false, and the FinishLoading handler does so too.
		/// </summary>
		public bool IsLoading
		{
			get => _isLoading;
			set
			{
				_isLoading = value;
				RaisePropertyChanged("IsLoading");
			}
		}

		private bool _isLoading;

		#endregion

		#region ICommand Tab

		public ICommand SelectedPeriodCommand
		{
			get
			{
				return _selectedPeriodCommand ??
					   (_selectedPeriodCommand = new RelayCommand(DoSelectedPeriodCommand));
			}
		}

		private ICommand _selectedPeriodCommand;

		/// <summary>
		/// The command parameter is the tab index as a string, "0" to "2". A non-string parameter
		/// reaches int.Parse as null and throws, and an index outside Tabs throws on the indexer;
		/// both are caught and only logged.
		/// </summary>
		private void DoSelectedPeriodCommand(object param)
		{
			try
			{
				_indexTab = int.Parse(param as string);
				foreach (var tab in Tabs)
				{
					// Every tab is closed first, so exactly one tab ends up marked open.
					tab.IsOpenned = false;
				}

				Tabs[_indexTab].IsOpenned = true;
				// SelectedTab is set before generation because the generators switch on it rather
				// than on _indexTab.
				SelectedTab = _indexTab;
				// All tabs are built with the constructor's chart type, so this keeps the donut or
				// combo path unchanged.
				_chartType = Tabs[_indexTab].ChartType;
				// During a wait for aggregation, only the selection is recorded; the FinishLoading
				// handler later calls Initialize, which redraws the tab stored in _indexTab.
				if (!IsLoading)
				{
					GetSolsatraData();
				}
			}
			catch (Exception e)
			{
				DependencyService.Get<ILogService>().WriteLog(e.ToString());
			}
		}

		#endregion

		#region ICommand Graph

		private void GetSolsatraData()
		{
			// Any chart type other than "Donut" goes to the combo generator.
			if (IsChartDonut())
			{
				GenerateDonutChartData();
			}
			else
			{
				GenerateComboChartData();
			}
		}

		#endregion

		/// <summary>
		/// Picks a colour by the source's position in the service's displayed-source list, so the
		/// first source gets the first entry.
		/// </summary>
		private string GetColorBySource(string source)
		{
			var colors = new List<string>
			{
				"#000000",
				"#3366cc",
				"#dc3912",
				"#ff9900",
				"#109618",
				"#990099",
				"#0099c6",
				"#dd4477",
				"#66aa00",
				"#b82e2e",
				"#316395",
				"#994499",
				"#22aa99",
				"#aaaa11",
				"#6633cc",
				"#e67300",
				"#8b0707",
				"#651067",
				"#329262",
				"#5574a6",
				"#3b3eac",
				"#b77322",
				"#16d620",
				"#b91383",
				"#f4359e",
				"#9c5935",
				"#a9c413",
				"#2a778d",
				"#668d1c",
				"#bea413",
				"#0c5922",
				"#743411"
			};

			// A source missing from that list gives index -1, and a position past the last entry
			// is also out of range; either makes the indexer throw, and the generator's catch logs
			// it, so no chart is sent.
			return colors[GetSourceIndex(source)];
		}

		private int GetSourceIndex(string source)
		{
			return _solsatraService.GetSourcesToDisplay().IndexOf(source);
		}

		/// <summary>
		/// Builds one row per bar as a text array of label, neighbours, same period one step
		/// earlier, and current value, followed by a style. The rows are concatenated with trailing
		/// commas and handed to CreateCompleteFileContent.
		/// </summary>
		private void GenerateComboChartData()
		{
			var chartData = string.Empty;
			// The combo path never adds to this, so the total passed on is always 0.
			double totalPeriode = 0;

			try
			{
				switch (SelectedTab)
				{
					case 0:
						// Twelve months, oldest first: i runs from 11 down to 0, so the list ends
						// with the current month.
						var mois = new List<DateTime>();
						for (var i = 11; i >= 0; i--)
						{
							mois.Add(DateTime.Now.AddMonths(-i));
						}

						foreach (var m in mois)
						{
							// Periods are matched as "MMMM yyyy" text in the current culture, so
							// stored Period values must use the same culture's month names or the
							// sums come out as 0.
							var consoPeriodeActuelle =
								_comboYear.Where(y => y.Period == m.ToString("MMMM yyyy")).Sum(y => y.Value);
							var consoPeriodePasssee = _comboYear.Where(y => y.Period == m.AddYears(-1).ToString("MMMM yyyy"))
								.Sum(y => y.Value);
							var consoVoisins =
								_comboYearBuilding.Where(y => y.Period == m.ToString("MMMM yyyy")).Sum(y => y.Value);

							if (m.ToString("MMMM yyyy") == DateTime.Now.ToString("MMMM yyyy"))
							{
								// Number formatting follows the current culture, so a comma
								// decimal separator is swapped for a point: 12.5 printed as "12,5"
								// becomes "12.5".
								chartData +=
									$"[\"{m:MMMM}\",{consoVoisins.ToString().Replace(",", ".")},{consoPeriodePasssee.ToString().Replace(",", ".")},{consoPeriodeActuelle.ToString().Replace(",", ".")}, \"color: {GetColorBySource(SelectedSource)}\" ],";

								// Setting SelectedPeriode triggers CalculatePerformance, but only
								// when the label differs from the previous one.
								SelectedPeriode = m.ToString("MMMM").FirstCharToUpper();
							}
							else
							{
								chartData +=
									$"[\"{m:MMMM}\",{consoVoisins.ToString().Replace(",", ".")},{consoPeriodePasssee.ToString().Replace(",", ".")},{consoPeriodeActuelle.ToString().Replace(",", ".")}, \"color: #475e74\" ],";
							}
						}

						break;
					case 1:
						// Week rows come from month-set dates in the last 35 days; their order
						// follows _comboMonth, so the last distinct date is treated as the current
						// week.
						var semaines = new List<DateTime>();
						foreach (var m in _comboMonth.Where(m => m.Date > DateTime.Now.AddDays(-35)))
						{
							semaines.Add(m.Date);
						}

						// Several entries per week share one Date; Distinct keeps one row each, in
						// order of first appearance.
						semaines = semaines.Distinct().ToList();

						foreach (var semaine in semaines)
						{
							var consoPeriodeActuelle = _comboMonth.Where(y => y.Date == semaine).Sum(y => y.Value);
							// The earlier value must sit on exactly the same date one month back;
							// otherwise it sums to 0.
							var consoPeriodePasssee =
								_comboMonth.Where(y => y.Date == semaine.AddMonths(-1)).Sum(y => y.Value);
							var consoVoisins = _comboMonthBuilding.Where(y => y.Date == semaine).Sum(y => y.Value);

							// A Date on the 3rd gives a label of "03 - 09" followed by the month
							// name of the 9th, and the same label is later matched in
							// CalculatePerformance.
							if (semaines.Last() == semaine)
							{
								chartData +=
									$"[\"{semaine:dd} - {semaine.AddDays(6):dd} {semaine.AddDays(6):MMMM}\",{consoVoisins.ToString().Replace(",", ".")},{consoPeriodePasssee.ToString().Replace(",", ".")},{consoPeriodeActuelle.ToString().Replace(",", ".")}, \"color: {GetColorBySource(SelectedSource)}\" ],";

								SelectedPeriode =
									$"{semaine:dd} - {semaine.AddDays(6):dd} {semaine.AddDays(6):MMMM}";
							}
							else
							{
								chartData +=
									$"[\"{semaine:dd} - {semaine.AddDays(6):dd} {semaine.AddDays(6):MMMM}\",{consoVoisins.ToString().Replace(",", ".")},{consoPeriodePasssee.ToString().Replace(",", ".")},{consoPeriodeActuelle.ToString().Replace(",", ".")}, \"color: #475e74\" ],";
							}
						}

						break;
					default:
						var jours = new List<DateTime>();
						// Seven days ending today, oldest first.
						for (var i = 6; i >= 0; i--)
						{
							jours.Add(DateTime.Now.AddDays(-i));
						}

						foreach (var day in jours)
						{
							var consoPeriodeActuelle =
								_comboWeek.Where(y => y.Date.Date == day.Date).Sum(y => y.Value);
							// The comparison point is the same weekday one week earlier, matched
							// on the date part only.
							var consoPeriodePasssee = _comboWeek
								.Where(y => y.Date.Date == day.AddDays(-7).Date)
								.Sum(y => y.Value);
							var consoVoisins =
								_comboWeekBuilding.Where(y => y.Date.Date == day.Date).Sum(y => y.Value);

							if (day.Date == DateTime.Now.Date)
							{
								chartData +=
									$"[\"{day:dddd}\",{consoVoisins.ToString().Replace(",", ".")},{consoPeriodePasssee.ToString().Replace(",", ".")},{consoPeriodeActuelle.ToString().Replace(",", ".")}, \"color: {GetColorBySource(SelectedSource)}\" ],";

								SelectedPeriode = day.ToString("dddd").FirstCharToUpper();
							}
							else
							{
								chartData +=
									$"[\"{day:dddd}\",{consoVoisins.ToString().Replace(",", ".")},{consoPeriodePasssee.ToString().Replace(",", ".")},{consoPeriodeActuelle.ToString().Replace(",", ".")}, \"color: #475e74\" ],";
							}
						}

						break;
				}

				// Cleared only after all rows are built; an exception above skips this and leaves
				// IsLoading as it was.
				IsLoading = false;

				// The first argument is the sender name the web view side filters on, which
				// differs from the donut's "HybridWebViewDonut".
				MessagingCenter.Send("HybridWebViewCombo", "Refresh",
					_stringFromHtmlFileService.CreateCompleteFileContent(chartData, totalPeriode, _chartType,
						IsGraphEuro));
			}
			catch (Exception e)
			{
				DependencyService.Get<ILogService>().WriteLog(e.ToString());
			}
		}
		
		/// <summary>
		/// Fills the comparison properties from stored instantaneous sensor values found by
		/// substring match on SensorId. It then builds one donut slice per source name and sends
		/// the rows with their summed total.
		/// </summary>
		private void GenerateDonutChartData()
		{
			var chartData = string.Empty;
			double totalPeriode = 0;
			var previousName = string.Empty;

			try
			{
				var instantaneous = _solsatraService.GetSavedConsumptionInstantaneous();
				switch (SelectedTab)
				{
					case 0:
						var period =
							instantaneous.FirstOrDefault(i =>
								i.SensorId.Contains("data_comparaisonanneeglissante"))?.Value;
						// Sensor values are parsed with the invariant culture, so "12.6" always
						// reads as twelve point six; a missing sensor or an empty value counts as
						// 0.
						var periodDouble = string.IsNullOrEmpty(period)
							? 0.0
							: double.Parse(period, CultureInfo.InvariantCulture);
						// Math.Round rounds halves to even, so 12.5 becomes 12 and -12.6 becomes
						// -13.
						PerformancePourcentagePeriodePassee = Convert.ToInt32(Math.Round(periodDouble));

						var neighbour =
							instantaneous.FirstOrDefault(i =>
								i.SensorId.Contains("data_comparaisonvoisinsannee"))?.Value;

						var neighbourInt = Convert.ToInt32(Math.Round(string.IsNullOrEmpty(neighbour)
							? 0.0
							: double.Parse(neighbour, CultureInfo.InvariantCulture)));

						PerformancePourcentageVoisins = neighbourInt.ToString();

						// The neighbour figure is held as text and parsed back here; zero counts
						// as not positive and shows orange.
						ColorVoisin = int.Parse(PerformancePourcentageVoisins) > 0 ? _colorBlue : _colorOrange;
						ColorPeriodePassee = PerformancePourcentagePeriodePassee > 0 ? _colorBlue : _colorOrange;

						PerformancePourcentagePeriodePasseeText = QueLanneeDerniere;
						// GetLiteralSignFromNumber reads PerformancePourcentagePeriodePassee, so
						// that property must already hold this tab's value.
						PerformanceLastPeriode = $"{GetLiteralSignFromNumber()} performant que l'année dernière.";

						// Stays null when no matching sensor exists, because of the
						// null-conditional access.
						PosteConsommateur = instantaneous
							.FirstOrDefault(i => i.SensorId.Contains("data_consommation_plusforteconsommation_annee"))
							?.Value.FirstCharToUpper();

						PosteProgression = instantaneous
							.FirstOrDefault(i => i.SensorId.Contains("data_consommation_progressionfacile_annee"))
							?.Value.FirstCharToUpper();

						// Sorting by Name puts equal names next to each other, and the
						// previousName check keeps only the first entry of each name. For names b,
						// a, a, the slices are the first a and then b.
						foreach (var consumptionEntity in _donutYear.OrderBy(i => i.Name))
						{
							if (previousName != consumptionEntity.Name)
							{
								// totalPeriode sums the kept slices only, matching what the chart
								// shows.
								totalPeriode += consumptionEntity.Total;
								chartData +=
									$"[\"{_solsatraService.SourceNameToDisplayName(consumptionEntity.Name)}\", {consumptionEntity.Total.ToString().Replace(",", ".")}],";
								previousName = consumptionEntity.Name;
							}
						}

						break;
					// Same steps as the year tab with the month sensor ids; here the texts are set
					// before the colours, which does not matter because the colours depend only on
					// the percentages.
					case 1:
						var performancePourcentagePeriodePassee =
							instantaneous.FirstOrDefault(i => i.SensorId.Contains("data_comparaisonmoisglissant"))?.Value;
						var performancePourcentagePeriodePasseeDouble = string.IsNullOrEmpty(performancePourcentagePeriodePassee)
							? 0.0
							: double.Parse(performancePourcentagePeriodePassee, CultureInfo.InvariantCulture);
						PerformancePourcentagePeriodePassee = Convert.ToInt32(Math.Round(performancePourcentagePeriodePasseeDouble));

						var performancePourcentageVoisins =
							instantaneous.FirstOrDefault(i => i.SensorId.Contains("data_comparaisonvoisinsmois"))?.Value;
						var performancePourcentageVoisinsInt = Convert.ToInt32(Math.Round(string.IsNullOrEmpty(performancePourcentageVoisins)
							? 0.0
							: double.Parse(performancePourcentageVoisins, CultureInfo.InvariantCulture)));
						PerformancePourcentageVoisins = performancePourcentageVoisinsInt.ToString();

						PerformancePourcentagePeriodePasseeText = QueLeMoisDernier;
						PerformanceLastPeriode = $"{GetLiteralSignFromNumber()} performant que le mois dernier.";

						ColorVoisin = int.Parse(PerformancePourcentageVoisins) > 0 ? _colorBlue : _colorOrange;
						ColorPeriodePassee = PerformancePourcentagePeriodePassee > 0 ? _colorBlue : _colorOrange;

						PosteConsommateur = instantaneous
							.FirstOrDefault(i => i.SensorId.Contains("data_consommation_plusforteconsommation_mois"))
							?.Value.FirstCharToUpper();

						PosteProgression = instantaneous
							.FirstOrDefault(i => i.SensorId.Contains("data_consommation_progressionfacile_mois"))
							?.Value.FirstCharToUpper();

						foreach (var consumptionEntity in _donutMonth.OrderBy(i => i.Name))
						{
							if (previousName != consumptionEntity.Name)
							{
								totalPeriode += consumptionEntity.Total;
								chartData +=
									$"[\"{_solsatraService.SourceNameToDisplayName(consumptionEntity.Name)}\", {consumptionEntity.Total.ToString().Replace(",", ".")}],";
								previousName = consumptionEntity.Name;
							}
						}

						break;
					// Week tab, reached for any index other than 0 or 1, using the week sensor
					// ids.
					default:

						var performancePourcentagePeriodePasseeSemaine =
							instantaneous.FirstOrDefault(i => i.SensorId.Contains("data_comparaisonsemaineglissante"))?.Value;
						var performancePourcentagePeriodePasseeDoubleSemaine = string.IsNullOrEmpty(performancePourcentagePeriodePasseeSemaine)
							? 0.0
							: double.Parse(performancePourcentagePeriodePasseeSemaine, CultureInfo.InvariantCulture);
						PerformancePourcentagePeriodePassee = Convert.ToInt32(Math.Round(performancePourcentagePeriodePasseeDoubleSemaine));

						var performancePourcentageVoisinsSemaine =
							instantaneous.FirstOrDefault(i => i.SensorId.Contains("data_comparaisonvoisinssemaine"))?.Value;
						var performancePourcentageVoisinsIntSemaine = Convert.ToInt32(Math.Round(string.IsNullOrEmpty(performancePourcentageVoisinsSemaine)
							? 0.0
							: double.Parse(performancePourcentageVoisinsSemaine, CultureInfo.InvariantCulture)));
						PerformancePourcentageVoisins = performancePourcentageVoisinsIntSemaine.ToString();

						PerformancePourcentagePeriodePasseeText = QueLaSemaineDerniere;
						PerformanceLastPeriode = $"{GetLiteralSignFromNumber()} performant que la semaine dernière.";

						ColorVoisin = int.Parse(PerformancePourcentageVoisins) > 0 ? _colorBlue : _colorOrange;
						ColorPeriodePassee = PerformancePourcentagePeriodePassee > 0 ? _colorBlue : _colorOrange;

						PosteConsommateur = instantaneous
							.FirstOrDefault(i => i.SensorId.Contains("data_consommation_plusforteconsommation_sem"))
							?.Value.FirstCharToUpper();

						PosteProgression = instantaneous
							.FirstOrDefault(i => i.SensorId.Contains("data_consommation_progressionfacile_sem"))
							?.Value.FirstCharToUpper();

						foreach (var consumptionEntity in _donutWeek.OrderBy(i => i.Name))
						{
							if (previousName != consumptionEntity.Name)
							{
								totalPeriode += consumptionEntity.Total;
								chartData +=
									$"[\"{_solsatraService.SourceNameToDisplayName(consumptionEntity.Name)}\", {consumptionEntity.Total.ToString().Replace(",", ".")}],";
								previousName = consumptionEntity.Name;
							}
						}

						break;
				}

				MessagingCenter.Send("HybridWebViewDonut", "Refresh",
					_stringFromHtmlFileService.CreateCompleteFileContent(chartData, totalPeriode, _chartType,
						IsGraphEuro));
			}
			catch (Exception e)
			{
				DependencyService.Get<ILogService>().WriteLog(e.ToString());
			}
		}

		/// <summary>
		/// Only a negative percentage reads as "moins"; zero and positive values read as "plus".
		/// </summary>
		private string GetLiteralSignFromNumber()
		{
			if (PerformancePourcentagePeriodePassee < 0)
			{
				return "moins";
			}

			return "plus";
		}

		#region Donut binding properties

		/// <summary>
		/// Positive when consumption fell compared with the earlier period, negative when it rose;
		/// the sign selects both the colour and the "plus"/"moins" word.
		/// </summary>
		public int PerformancePourcentagePeriodePassee
		{
			get => _performancePourcentagePeriodePassee;
			set
			{
				_performancePourcentagePeriodePassee = value;
				RaisePropertyChanged("PerformancePourcentagePeriodePassee");
			}
		}

		private int _performancePourcentagePeriodePassee;

		/// <summary>
		/// Kept as text, with the same sign convention, and turned back into a number for the
		/// colour choice.
		/// </summary>
		public string PerformancePourcentageVoisins
		{
			get => _performancePourcentageVoisins;
			set
			{
				_performancePourcentageVoisins = value;
				RaisePropertyChanged("PerformancePourcentageVoisins");
			}
		}

		private string _performancePourcentageVoisins;

		public string PerformancePourcentagePeriodePasseeText
		{
			get => _performancePourcentagePeriodePasseeText;
			set
			{
				_performancePourcentagePeriodePasseeText = value;
				RaisePropertyChanged("PerformancePourcentagePeriodePasseeText");
			}
		}

		private string _performancePourcentagePeriodePasseeText;

		public Color ColorPeriodePassee
		{
			get => _colorPeriodePassee;
			set
			{
				_colorPeriodePassee = value;
				RaisePropertyChanged("ColorPeriodePassee");
			}
		}

		private Color _colorPeriodePassee;

		public Color ColorVoisin
		{
			get => _colorVoisin;
			set
			{
				_colorVoisin = value;
				RaisePropertyChanged("ColorVoisin");
			}
		}

		private Color _colorVoisin;

		public string PosteConsommateur
		{
			get => _posteConsommateur;
			set
			{
				_posteConsommateur = value;
				RaisePropertyChanged("PosteConsommateur");
			}
		}

		private string _posteConsommateur;

		public string PosteProgression
		{
			get => _posteProgression;
			set
			{
				_posteProgression = value;
				RaisePropertyChanged("PosteProgression");
			}
		}

		private string _posteProgression;

		public string PerformanceLastPeriode
		{
			get => _performanceLastPeriode;
			set
			{
				_performanceLastPeriode = value;
				RaisePropertyChanged("PerformanceLastPeriode");
			}
		}

		private string _performanceLastPeriode;
		private string _selectedSource;

		#endregion

		#region Combo binding properties

		/// <summary>
		/// Assigning the same value again does nothing; a new value reloads every aggregate for
		/// that source.
		/// </summary>
		public string SelectedSource
		{
			get => _selectedSource;
			set
			{
				if (_selectedSource == value)
				{
					return;
				}

				_selectedSource = value;
				// _sourceType must be updated before Initialize, because the combo loads inside it
				// filter on it.
				_sourceType = _solsatraService.SourceDisplayNameToName(value);
				Initialize();
				RaisePropertyChanged("SelectedSource");
			}
		}

		/// <summary>
		/// The equality check means CalculatePerformance runs only when the highlighted label
		/// actually changes.
		/// </summary>
		public string SelectedPeriode
		{
			get => _selectedPeriode;
			set
			{
				if (value == _selectedPeriode)
				{
					return;
				}

				_selectedPeriode = value;
				CalculatePerformance();
				RaisePropertyChanged("SelectedPeriode");
			}
		}

		#endregion

		private string _selectedPeriode;

		/// <summary>
		/// Recomputes the comparison figures for the bar named by SelectedPeriode within the tab in
		/// SelectedTab. It has no catch of its own, so a failed lookup propagates to the caller;
		/// from GenerateComboChartData that is the surrounding catch.
		/// </summary>
		private void CalculatePerformance()
		{
			DateTime mois;
			DateTime semaine;
			DateTime day;
			switch (SelectedTab)
			{
				case 0:
					var moisList = new List<DateTime>();
					for (var i = 11; i >= 0; i--)
					{
						moisList.Add(DateTime.Now.AddMonths(-i));
					}

					// The label was upper-cased by FirstCharToUpper, and ToLower undoes this only
					// when the culture's month names are all lowercase. If no month matches, or
					// SelectedPeriode is null, First or ToLower throws.
					mois = moisList.First(m => m.ToString("MMMM") == SelectedPeriode.ToLower());
					var consoPeriodeActuelle =
						_comboYear.Where(y => y.Period == mois.ToString("MMMM yyyy")).Sum(y => y.Value);
					var consoPeriodePasssee = _comboYear.Where(y => y.Period == mois.AddYears(-1).ToString("MMMM yyyy"))
						.Sum(y => y.Value);
					var consoVoisin = _comboYearBuilding.Where(y => y.Period == mois.ToString("MMMM yyyy")).Sum(y => y.Value);

					// Percentage of change against the earlier period, capped at 100. With 200
					// before and 150 now the difference is 50, giving +25; with 100 before and 180
					// now it gives -80. With 100 before and 300 now the 200 is capped to -100, and
					// with 0 before it is always +100.
					var isConsoPasseePlusGrande = consoPeriodePasssee > consoPeriodeActuelle;
					var differencePourcentage = isConsoPasseePlusGrande
						? consoPeriodePasssee - consoPeriodeActuelle
						: consoPeriodeActuelle - consoPeriodePasssee;
					// A zero earlier value avoids division by zero and counts as a full positive
					// 100; equal values give 0.
					var pourcentage = consoPeriodePasssee == 0
						? 100
						: differencePourcentage / consoPeriodePasssee * 100;
					var pourcentageInt = pourcentage > 100 ? 100 : Convert.ToInt32(Math.Round(pourcentage, 0));
					PerformancePourcentagePeriodePassee = isConsoPasseePlusGrande || consoPeriodePasssee == 0
						? pourcentageInt
						: -pourcentageInt;

					// Same rule with the neighbours' sum as the reference: 120 for the neighbours
					// and 90 now gives a difference of 30, which is 25% of 120, stored as "25".
					var isConsoVoisinPlusGrande = consoVoisin > consoPeriodeActuelle;
					var differencePourcentageVoisin = consoVoisin > consoPeriodeActuelle
						? consoVoisin - consoPeriodeActuelle
						: consoPeriodeActuelle - consoVoisin;
					var pourcentageVoisin = consoVoisin == 0
						? 100
						: differencePourcentageVoisin / consoVoisin * 100;
					var pourcentageVoisinInt = pourcentageVoisin > 100 ? 100 : Convert.ToInt32(Math.Round(pourcentageVoisin, 0));
					var pourcentageVoisinSigne = isConsoVoisinPlusGrande || consoVoisin == 0
						? pourcentageVoisinInt
						: -pourcentageVoisinInt;
					PerformancePourcentageVoisins = pourcentageVoisinSigne.ToString();

					PerformanceLastPeriode = $"{GetLiteralSignFromNumber()} performant que l'année dernière.";
					PerformancePourcentagePeriodePasseeText = QueLanneeDerniere;
					// The colours are set last, after both percentages exist.
					ColorVoisin = int.Parse(PerformancePourcentageVoisins) > 0 ? _colorBlue : _colorOrange;
					ColorPeriodePassee = PerformancePourcentagePeriodePassee > 0 ? _colorBlue : _colorOrange;
					break;
				case 1:
					var semaines = new List<DateTime>();
					foreach (var m in _comboMonth.Where(m => m.Date > DateTime.Now.AddDays(-35)))
					{
						semaines.Add(m.Date);
					}

					semaines = semaines.Distinct().ToList();
					// Rebuilds the week list exactly as the generator does and matches on the same
					// label text; First throws if no week produces it.
					semaine = semaines.First(w => $"{w:dd} - {w.AddDays(6):dd} {w.AddDays(6):MMMM}" == SelectedPeriode);
					var consoPeriodeActuelleMois = _comboMonth.Where(y => y.Date == semaine).Sum(y => y.Value);
					var consoPeriodePasssee2 =
						_comboMonth.Where(y => y.Date == semaine.AddMonths(-1)).Sum(y => y.Value);
					var consoVoisin2 = _comboMonthBuilding.Where(y => y.Date == semaine).Sum(y => y.Value);

					var isConsoPasseePlusGrande2 = consoPeriodePasssee2 > consoPeriodeActuelleMois;
					var differencePourcentage2 = isConsoPasseePlusGrande2
						? consoPeriodePasssee2 - consoPeriodeActuelleMois
						: consoPeriodeActuelleMois - consoPeriodePasssee2;
					var pourcentage2 = consoPeriodePasssee2 == 0
						? 100
						: differencePourcentage2 / consoPeriodePasssee2 * 100;
					var pourcentage2Int = pourcentage2 > 100 ? 100 : Convert.ToInt32(Math.Round(pourcentage2, 0));
					PerformancePourcentagePeriodePassee = isConsoPasseePlusGrande2 || consoPeriodePasssee2 == 0
						? pourcentage2Int
						: -pourcentage2Int;

					var isConsoVoisinPlusGrande2 = consoVoisin2 > consoPeriodeActuelleMois;
					var differencePourcentageVoisin2 = consoVoisin2 > consoPeriodeActuelleMois
						? consoVoisin2 - consoPeriodeActuelleMois
						: consoPeriodeActuelleMois - consoVoisin2;
					var pourcentageVoisin2 = consoVoisin2 == 0
						? 100
						: differencePourcentageVoisin2 / consoVoisin2 * 100;
					var pourcentageVoisinInt2 = pourcentageVoisin2 > 100 ? 100 : Convert.ToInt32(Math.Round(pourcentageVoisin2, 0));
					var pourcentageVoisinSigne2 = isConsoVoisinPlusGrande2 || consoVoisin2 == 0
						? pourcentageVoisinInt2
						: -pourcentageVoisinInt2;
					PerformancePourcentageVoisins = pourcentageVoisinSigne2.ToString();

					PerformanceLastPeriode = $"{GetLiteralSignFromNumber()} performant que le mois dernier.";
					PerformancePourcentagePeriodePasseeText = QueLeMoisDernier;
					ColorVoisin = int.Parse(PerformancePourcentageVoisins) > 0 ? _colorBlue : _colorOrange;
					ColorPeriodePassee = PerformancePourcentagePeriodePassee > 0 ? _colorBlue : _colorOrange;
					break;
				// Week tab: the bar is found by weekday name among the last seven days, each of
				// which has a different name.
				default:
					var semaineList = new List<DateTime>();
					for (var i = 6; i >= 0; i--)
					{
						semaineList.Add(DateTime.Now.AddDays(-i));
					}

					day = semaineList.First(d => d.ToString("dddd") == SelectedPeriode.ToLower());
					var consoPeriodeActuelleSemaine =
						_comboWeek.Where(y => y.Date.Date == day.Date).Sum(y => y.Value);
					var consoPeriodePasssee3 = _comboWeek
						.Where(y => y.Date.Date == day.AddDays(-7).Date)
						.Sum(y => y.Value);
					var consoVoisin3 =
						_comboWeekBuilding.Where(y => y.Date.Date == day.Date).Sum(y => y.Value);

					var isConsoPasseePlusGrande3 = consoPeriodePasssee3 > consoPeriodeActuelleSemaine;
					var differencePourcentage3 = isConsoPasseePlusGrande3
						? consoPeriodePasssee3 - consoPeriodeActuelleSemaine
						: consoPeriodeActuelleSemaine - consoPeriodePasssee3;
					var pourcentage3 = consoPeriodePasssee3 == 0
						? 100
						: differencePourcentage3 / consoPeriodePasssee3 * 100;
					var pourcentage3Int = pourcentage3 > 100 ? 100 : Convert.ToInt32(Math.Round(pourcentage3, 0));
					PerformancePourcentagePeriodePassee = isConsoPasseePlusGrande3 || consoPeriodePasssee3 == 0
						? pourcentage3Int
						: -pourcentage3Int;

					var isConsoVoisinPlusGrande3 = consoVoisin3 > consoPeriodeActuelleSemaine;
					var differencePourcentageVoisin3 = consoVoisin3 > consoPeriodeActuelleSemaine
						? consoVoisin3 - consoPeriodeActuelleSemaine
						: consoPeriodeActuelleSemaine - consoVoisin3;
					var pourcentageVoisin3 = consoVoisin3 == 0
						? 100
						: differencePourcentageVoisin3 / consoVoisin3 * 100;
					var pourcentageVoisinInt3 = pourcentageVoisin3 > 100 ? 100 : Convert.ToInt32(Math.Round(pourcentageVoisin3, 0));
					var pourcentageVoisinSigne3 = isConsoVoisinPlusGrande3 || consoVoisin3 == 0
						? pourcentageVoisinInt3
						: -pourcentageVoisinInt3;
					PerformancePourcentageVoisins = pourcentageVoisinSigne3.ToString();

					PerformancePourcentagePeriodePasseeText = QueLaSemaineDerniere;
					PerformanceLastPeriode = $"{GetLiteralSignFromNumber()} performant que la semaine dernière.";
					ColorVoisin = int.Parse(PerformancePourcentageVoisins) > 0 ? _colorBlue : _colorOrange;
					ColorPeriodePassee = PerformancePourcentagePeriodePassee > 0 ? _colorBlue : _colorOrange;
					break;
			}
		}
		
		#region GoToBonusPageCommand

		public ICommand GoToBonusPageCommand
		{
			get { return _goToBonusPageCommand ?? (_goToBonusPageCommand = new RelayCommand(DoGoToBonusPageCommand)); }
		}

		private ICommand _goToBonusPageCommand;

		/// <summary>
		/// GoToSpecificPage is inherited; this command only supplies a new BonusPage each time it
		/// runs.
		/// </summary>
		private void DoGoToBonusPageCommand(object param)
		{
			GoToSpecificPage(new BonusPage());
		}

		#endregion
		
		#region ConvertKwhEuroCommand

		public ICommand ConvertKwhEuroCommand
		{
			get { return _convertKwhEuroCommand ?? (_convertKwhEuroCommand = new RelayCommand(DoConvertKwhEuroCommand)); }
		}

		private ICommand _convertKwhEuroCommand;

		/// <summary>
		/// The parameter "1" selects euros and any other value selects kWh. Nothing happens when
		/// the unit is unchanged, so a repeated tap does not reload.
		/// </summary>
		private async void DoConvertKwhEuroCommand(object param)
		{
			var isGraphEuro = param as string == "1";
			if (IsGraphEuro != isGraphEuro)
			{
				IsGraphEuro = isGraphEuro;
				// The price disclaimer is shown when switching to euros unless the user has turned
				// it off, and the reload waits until the popup task completes.
				if (IsGraphEuro && !Settings.NePlusAfficherConversionEuro)
				{
					await _infoPopup.Open();
				}

				// Reloading from storage is what removes or applies the euro scaling, since the
				// conversions only multiply freshly loaded data.
				Initialize();
			}
		}
		
		#endregion
	}
}
