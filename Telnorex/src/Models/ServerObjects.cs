namespace Telnorex.Models
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Answer of the OAuth token call.
    /// </summary>
    public class LoginToken
    {
        public string access_token { get; set; }
    }

    /// <summary>
    /// Answer of the login call.
    /// </summary>
    public class Login
    {
        public string token { get; set; }
    }

    public class SavingsRootObject
    {
    }

    public class AnimationRootObject
    {
        public List<Animation> Animations { get; set; }
    }

    public class FeedbackRootObject
    {
        public List<Feedback> Feedbacks { get; set; }
    }

    /// <summary>
    /// A remark the resident sends from "Vos remarques".
    /// </summary>
    public class Feedback
    {
        public string Message { get; set; }

        public DateTime Date { get; set; }
    }

    /// <summary>
    /// A push message turned into a notification by the platform.
    /// </summary>
    public class Notification
    {
        public string Message { get; set; }

        /// <summary>
        /// Intrusion level from 1 to 3; shown only when the user's level is at least this.
        /// </summary>
        public int Level { get; set; }

        /// <summary>
        /// Advice the notification opens; 0 when none.
        /// </summary>
        public int IdAdvice { get; set; }

        public DateTime Timestamp { get; set; }
    }
}
