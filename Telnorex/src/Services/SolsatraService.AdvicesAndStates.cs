/*
 * Fetches advice categories, savings figures and instantaneous light and shutter readings from the
 * Solsatra server and parses each JSON response from a stream with the shared serializer. Every
 * request first awaits CheckConnection and goes ahead only when Constants.LoginToken is set;
 * otherwise the call returns null or stores nothing. Advices are mapped to entities and handed to
 * the database manager, while the other data is returned to the caller. The light and shutter
 * counts and both schedule methods are built on GetInstantByType.
 */
using Telnorex.Commons;
using Telnorex.DataAccess.Databases.Entities;
using Telnorex.DataAccess.Interfaces;
using Telnorex.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Telnorex.Services
{
	public partial class SolsatraService
	{
		public async Task GetAdvices()
		{
			await CheckConnection();
			if (Constants.LoginToken != null)
			{
				var url = SolsatraServerUri + "api/v1/admin/advices";
				var response = await _client.GetAsync(url);
				// A non-success status throws here, outside the try, so it reaches the caller
				// instead of being logged.
				response.EnsureSuccessStatusCode();
				try
				{
					using (var stream = await response.Content.ReadAsStreamAsync())
					using (var sr = new StreamReader(stream))
					using (var reader = new JsonTextReader(sr))
					{
						var adviceRootObject = _serializer.Deserialize<AdviceRootObject>(reader);
						List<AdviceCategoryEntity> listCategories = new List<AdviceCategoryEntity>();
						foreach (var category in adviceRootObject.AdviceCategories)
						{
							var adviceCategoryEntity = new AdviceCategoryEntity();
							// The category Id is the first character of CategoryName parsed as a
							// digit, e.g. "3 ..." gives 3. Two categories starting with the same
							// digit get the same Id, and a name without a leading digit throws,
							// which the catch logs.
							adviceCategoryEntity.Id = int.Parse(category.CategoryName.Substring(0, 1));
							adviceCategoryEntity.CategoryName = category.CategoryName;
							adviceCategoryEntity.Advices = new List<AdviceEntity>();
							foreach (var advice in category.Advices)
								adviceCategoryEntity.Advices.Add(new AdviceEntity()
								{
									Id = advice.Id,
									IdCategory = adviceCategoryEntity.Id,
									Duration = advice.Duration,
									ThumbnailUrl = advice.ThumbnailUrl,
									Description = advice.Description,
									Url = advice.Url,
									Title = advice.Title,
									Type = advice.Type
								});
							listCategories.Add(adviceCategoryEntity);
						}
						// Storage happens only after every category is mapped, so an exception
						// partway through saves nothing.
						_databaseManagerService.AddAdvices(listCategories);
					}
				}
				catch (Exception e)
				{
					DependencyService.Get<ILogService>().WriteLog(e.ToString());
				}
			}
		}

		public async Task<SavingsRootObject> GetSavingsFromSolsatraService()
		{
			SavingsRootObject savingsRootObject;
			await CheckConnection();
			if (Constants.LoginToken != null)
			{
				var url = SolsatraServerUri + "api/v1/data/instantaneous/savings";
				var response = await _client.GetAsync(url);
				// As in GetAdvices, a failed status throws to the caller, while a parse error is
				// logged and returns null.
				response.EnsureSuccessStatusCode();
				try
				{
					using (var stream = await response.Content.ReadAsStreamAsync())
					using (var sr = new StreamReader(stream))
					using (var reader = new JsonTextReader(sr))
					{
						savingsRootObject = _serializer.Deserialize<SavingsRootObject>(reader);
					}
				}
				catch (Exception exception)
				{
					DependencyService.Get<ILogService>().WriteLog(exception.ToString());
					return null;
				}
			}
			else
			{
				return null;
			}
			return savingsRootObject;
		}

		public async Task<string> GetDeletedAppliances()
		{
			try
			{
				// A null result from GetInstantByType yields null here, but a null Instantaneous
				// throws and ends in the "0/0" fallback.
				var lightsOld = (await GetInstantByType("light"))?.Instantaneous.Results;

				if (lightsOld != null && lightsOld?.Count > 0)
				{
					// The filter counts lights whose value is "on";
					// e.g. 3 of 5 lights on gives "3/5". Exact, case-sensitive match with no
					// trimming, unlike the shutter count.
					var countLightsOn = lightsOld.Where(l => l.Value == "on").ToList().Count;
					var countLights = lightsOld.Count;

					return countLightsOn + "/" + countLights;
				}
				// An empty or missing list returns DefaultValueLightsAndShutters, while an
				// exception returns the literal "0/0".
				return DefaultValueLightsAndShutters;
			}
			catch (Exception e)
			{
				DependencyService.Get<ILogService>().WriteLog(e.ToString());
				return 0 + "/" + 0;
			}
		}

		public async Task<string> GetDeletedShutter()
		{
			try
			{
				var shuttersOld = (await GetInstantByType("shutter"))?.Instantaneous.Results;

				if (shuttersOld != null && shuttersOld?.Count > 0)
				{
					// Trimming lets " closed " count, but the match stays case-sensitive. A null
					// Value throws, and the catch returns "0/0".
					var countShuttersClosed = shuttersOld.Where(l => l.Value.Trim() == "closed").ToList().Count;
					var countShutters = shuttersOld.Count;

					return countShuttersClosed + "/" + countShutters;
				}
				return DefaultValueLightsAndShutters;
			}
			catch (Exception e)
			{
				DependencyService.Get<ILogService>().WriteLog(e.ToString());
				return 0 + "/" + 0;
			}
		}

		public async Task<InstantRootObject> GetInstantByType(string type)
		{
			try
			{
				await CheckConnection();
				if (Constants.LoginToken == null)
				{
					return null;
				}
				// The type is placed straight into the path, e.g. "shutter" gives
				// ".../instantaneous/type/shutter".
				var url =
					$"{SolsatraServerUri}api/v1/data/instantaneous/type/{type}";
				var response = await _client.GetAsync(url);
				response.EnsureSuccessStatusCode();
				using (var stream = await response.Content.ReadAsStreamAsync())
				using (var sr = new StreamReader(stream))
				using (var reader = new JsonTextReader(sr))
				{
					return _serializer.Deserialize<InstantRootObject>(reader);
				}
			}
			catch (Exception exception)
			{
				// Any failure, including a bad status, is logged and returned as null, so callers
				// must handle null.
				DependencyService.Get<ILogService>().WriteLog(exception.ToString());
				return null;
			}
		}

		/// <summary>
		/// Returns the same instantaneous light data that GetDeletedAppliances counts.
		/// </summary>
		public async Task<InstantRootObject> GetDeltaLightSchedules()
		{
			return await GetInstantByType("light");
		}

		public async Task<InstantRootObject> GetDeltaShutterSchedules()
		{
			return await GetInstantByType("shutter");
		}
	}
}
