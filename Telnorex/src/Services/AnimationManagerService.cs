/*
 * Picks which animation files to play, by reading animation records from the database and
 * filtering them by type and by a title keyword. The shared _isAnimationTail flag chooses between
 * titles containing Tail and titles containing Legs. It is set from the chosen introduction in
 * GetFirstAnimations, flipped by GetRandomAnimationNamesOfOtherType, and only read by the
 * transition notification methods. Each playlist is a random run of default animations of the
 * current kind, followed by one transition of that kind. CheckDifferenceAnimations compares
 * server, database and folder contents, and clears the folder and the database when they differ.
 */
using Telnorex.Business.Database;
using Telnorex.Commons;
using Telnorex.DataAccess.Databases.Entities;
using Telnorex.Interfaces;
using Telnorex.Models;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;

namespace Telnorex.Services
{
    public class AnimationManagerService
    {
        private readonly AnimationBusiness _animationBusiness;
        private static readonly Random Random = new Random(); // Avoid getting the same number you can create one instance aside the method.
        /// <summary>
        /// Shared state: true selects titles containing Tail, false selects titles containing Legs,
        /// for both default animations and transitions.
        /// </summary>
        private bool _isAnimationTail;
        private const string Tail = "queue";
        private const string Legs = "pattes";
        private const string DefaultType = "Par défaut";
        private const string TransitionType = "Transition";
        private const string IntroductionType = "Introduction";

        public AnimationManagerService()
        {
            _animationBusiness = new AnimationBusiness();
        }

        public ObservableCollection<string> GetRandomAnimationNamesOfOtherType()
        {
            // Flips the kind before building, so the new playlist uses the other kind and later
            // transition checks see the flipped value.
            _isAnimationTail = !_isAnimationTail;
            return GetRandomAnimationNames();
        }

        public ObservableCollection<string> GetRandomAnimationNames()
        {
            var animationsPath = _animationBusiness.GetItems()
                                                  .Where(a => a.Type == DefaultType && a.Title.ToLower().Contains(_isAnimationTail ? Tail : Legs))
                                                  .ToList()
                                                  .Select(anim => anim.AndroidFilePath)
                                                  .ToList();

            // The upper bound is exclusive, so take is 2, 3 or 4.
            var take = Random.Next(2, 5);

            // Repeats a short list until it holds more than take items. With 1 match and take 3,
            // the list grows from [a] to [a,a,a,a] and is then cut to [a,a,a].
            if (animationsPath.Count < take)
            {
                var animations = new List<string>(animationsPath);

                // An empty list never grows, so it is left empty when no animation matches.
                while(animations.Count > 0 && animationsPath.Count <= take)
                    animationsPath.AddRange(animations);

            }

            animationsPath = animationsPath.Take(take).ToList();

            // Shuffles only after the cut, so the order is random and the transition added next
            // always stays last.
            animationsPath.Shuffle();
            animationsPath.Add(GetTransition());

            return new ObservableCollection<string>(animationsPath);
        }

        public bool CheckDifferenceAnimations(List<Animation> animations)
        {
            var animationsInDB = _animationBusiness.GetItems();
            // Only the last '/' segment of each path is compared, so a server path such as
            // x/y/a.mp4 matches a database Name or folder file a.mp4.
            var animationsInServer = animations.Select(animation => animation.Path.Split('/').Last()).ToList();
            var animationsInFolder = DependencyService.Get<IFolderManagerService>().GetAnimationsInFolder().Select(animationPath => animationPath.Split('/').Last()).ToList();
  
            // Only server files missing locally count; local files that the server no longer lists
            // do not trigger the reset.
            var diffServerWithDB = animationsInServer.Except(animationsInDB.Select(x => x.Name)).ToList();
            var diffServerWithFolder = animationsInServer.Except(animationsInFolder).ToList();

            if (diffServerWithDB?.Count > 0 || diffServerWithFolder?.Count > 0)
            {
                // Removes both the folder and every database row, so both stores are empty
                // afterwards and true is returned.
                DependencyService.Get<IFolderManagerService>().DeleteAnimationFolder();
                foreach (var animation in animationsInDB)
                {
                    _animationBusiness.DeleteItem(animation.Id);
                }

                return true;
            }

            return false;
        }

        public string GetAnimationPath(string animation)
        {
            // When no record has this Name, FirstOrDefault yields null and reading AndroidFilePath
            // throws; the catch turns this into an empty string.
            try
            {
                return _animationBusiness.GetItems()
                                         .FirstOrDefault(a=> a.Name == animation)
                                         .AndroidFilePath;
            }
            catch (Exception)
            {
                return "";
            }
        }

        public ObservableCollection<string> GetFirstAnimations()
        {
            var introductionAnimationsStart = _animationBusiness.GetItems()
                                                           .Where(a => a.Title.ToLower().Contains("premiere") && a.Type == IntroductionType).ToList();
            var index = Random.Next(introductionAnimationsStart.Count);
            var introductionAnimationStart = introductionAnimationsStart.ElementAt(index);

            var introductionAnimationsEnd = _animationBusiness.GetItems()
                                                            .Where(a => a.Type == IntroductionType && a.Title.ToLower().Contains("apparition")).ToList();
            index = Random.Next(introductionAnimationsEnd.Count);
            var introductionAnimationEnd = introductionAnimationsEnd.ElementAtOrDefault(index);

            // Unlike the Contains filters, this needs Tail as a whole word in the title, and the
            // result sets the kind for the playlist built next.
            _isAnimationTail = introductionAnimationEnd.Title.ToLower().Split(' ').Any(word => word == Tail);
            var animations = GetRandomAnimationNames();
            // Both inserts go at index 0, so the final order is start, end, the random animations,
            // then the transition.
            animations.Insert(0, introductionAnimationEnd.AndroidFilePath);
            animations.Insert(0, introductionAnimationStart.AndroidFilePath);

            return animations;
        }

        /// <summary>
        /// When nothing is playing, it returns empty if the transition matches the current kind,
        /// otherwise a transition of the current kind. When playing, it returns empty if the kinds
        /// differ, otherwise a transition of the other kind. For example, with the tail kind
        /// current, a playing transition whose title contains Tail yields a Legs transition.
        /// </summary>
        public string GetTransitionNotification(int transitionId, bool isTransitionPlaying)
        {
            var animation = _animationBusiness.Get(transitionId);

            var endTransitionInTail = animation.Title.ToLower().Contains(Tail);
            if ((_isAnimationTail == endTransitionInTail && !isTransitionPlaying) || (_isAnimationTail != endTransitionInTail && isTransitionPlaying))
               return string.Empty;

            if (isTransitionPlaying)
                return GetOtherTypeTransition();

            return GetTransition();
        }

        public string GetEndTransitionNotification(int transitionId)
        {
            var animation = _animationBusiness.Get(transitionId);

            var endTransitionInTail = animation.Title.ToLower().Contains(Tail);
            if (_isAnimationTail == endTransitionInTail)
                return string.Empty;

            return GetOtherTypeTransition();
        }

        /// <summary>
        /// Flips the flag around the lookup and restores it, so the shared kind is unchanged after
        /// the call.
        /// </summary>
        private string GetOtherTypeTransition()
        {
            _isAnimationTail = !_isAnimationTail;
            var transition = GetTransition();
            _isAnimationTail = !_isAnimationTail;

            return transition;
        }

        private string GetTransition()
        {
            var animationsTransition = _animationBusiness.GetItems()
                                                         .Where(a => a.Type == TransitionType && a.Title.ToLower().Contains(_isAnimationTail ? Tail : Legs))
                                                         .ToList();

            // Random.Next(0) returns 0 and ElementAtOrDefault(0) on an empty list is null, so no
            // matching transition gives a null path.
            var index = Random.Next(animationsTransition.Count);

            return animationsTransition.ElementAtOrDefault(index)?.AndroidFilePath;
        }
    }
}
