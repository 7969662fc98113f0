/*
 * Converts between stored entities and screen models by testing the runtime type of the source;
 * TDest is never examined. Each branch builds a new object and casts it through object to TDest,
 * so asking for a TDest that does not match the branch throws InvalidCastException at run time.
 * Advice category lists become AdviceCategory lists, with each of their advices mapped as a single
 * AdviceEntity. Notifications map both ways between NotificationEntity and
 * DisabledNotificationVMWrapper.
 */
namespace Telnorex.Commons
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Telnorex.DataAccess.Databases.Entities;
    using Telnorex.Models;
    using Telnorex.ViewModels.EntitiesVMWrappers;

    /// <summary>
    /// One shared mapper between the stored entities and the models or wrappers the screens use.
    /// Only the pairs below are known.
    /// </summary>
    public class MapperSingleton
    {
        public static MapperSingleton Instance { get; } = new MapperSingleton();

        private MapperSingleton()
        {
        }

        public TDest Map<TSource, TDest>(TSource source)
        {
            switch (source)
            {
                // A null source gives null for reference types, or the default value otherwise,
                // before any type test runs.
                case null:
                    return default(TDest);
                // Every category needs a loaded Advices list, because calling Select on a null
                // list throws ArgumentNullException.
                case List<AdviceCategoryEntity> adviceCategories:
                    return (TDest)(object)adviceCategories.Select(category => new AdviceCategory
                    {
                        CategoryName = category.CategoryName,
                        Advices = category.Advices.Select(Map<AdviceEntity, Advice>).ToList()
                    }).ToList();
                // IdCategory is not copied, so an Advice knows only its own id.
                case AdviceEntity advice:
                    return (TDest)(object)new Advice
                    {
                        Id = advice.Id,
                        Title = advice.Title,
                        Description = advice.Description,
                        ThumbnailUrl = advice.ThumbnailUrl,
                        Url = advice.Url,
                        Type = advice.Type,
                        Duration = advice.Duration
                    };
                case NotificationEntity notification:
                    // IsDisabled is set last: its setter saves the wrapper, so every other member
                    // must already hold the stored value.
                    return (TDest)(object)new DisabledNotificationVMWrapper
                    {
                        Id = notification.Id,
                        Text = notification.Message,
                        Timestamp = notification.Timestamp,
                        IsRead = notification.IsRead,
                        IdAdvice = notification.IdAdvice,
                        IsDisabled = notification.IsIgnored
                    };
                // This is the reverse of the case above, and it carries IsDisabled back into
                // IsIgnored so that a save keeps the user's choice.
                case DisabledNotificationVMWrapper wrapper:
                    return (TDest)(object)new NotificationEntity
                    {
                        Id = wrapper.Id,
                        Message = wrapper.Text,
                        IsIgnored = wrapper.IsDisabled,
                        Timestamp = wrapper.Timestamp,
                        IsRead = wrapper.IsRead,
                        IdAdvice = wrapper.IdAdvice
                    };
                // Any other source type ends up here. For example, a List<AdviceEntity> is not a
                // List<AdviceCategoryEntity>, so mapping it throws.
                default:
                    throw new NotSupportedException($"No map from {typeof(TSource).Name} to {typeof(TDest).Name}");
            }
        }
    }
}
