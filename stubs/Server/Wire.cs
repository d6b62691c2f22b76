// Stand-in for the app's REST backend: the JSON shapes it reads and writes. Property names are
// the app's model property names (CylaRen.Models), sent as they are (PascalCase).
using System.Collections.Generic;

namespace CylaRen.Server
{
    /// <summary>
    /// What the app sends about a user (its UserInfo); only the fields the server uses.
    /// </summary>
    public sealed class UserBody
    {
        public string UserID { get; set; }
        public string Email { get; set; }
        public string Password { get; set; }
        public string TempPassword { get; set; }
        public string NameFull { get; set; }
        public string UserType { get; set; }
        public string ProductName { get; set; }
        public string ProductSN { get; set; }
        public bool IsCompleteSignUp { get; set; }
        public string Gender { get; set; }
        public string BirthMonth { get; set; }
        public string BirthDate { get; set; }
        public string BirthYear { get; set; }
        public string Goals { get; set; }
        public string FavoriteClasses { get; set; }
        public string AppLanguage { get; set; }
        public string AppFrom { get; set; }
        public string Country { get; set; }
        public string Region { get; set; }
        public string City { get; set; }
    }

    /// <summary>
    /// The app's UserInfoResponse, sent inside {"User": ...}.
    /// </summary>
    public sealed record Profile
    {
        public string AccessToken { get; set; }
        public bool IsAccessTokenExpired { get; set; }
        public bool IsCompleteSignUp { get; set; }
        public bool IsSaveVideo { get; set; }
        public string NameFull { get; set; } = "NA";
        public string ProductName { get; set; } = "NA";
        public string ProductSN { get; set; } = "NA";
        public string UserType { get; set; } = "NA";
        public bool IsAutoPlayVideo { get; set; } = true;
        public bool IsReceiveEmail { get; set; } = true;
        public string Gender { get; set; } = "NA";
        public string BirthMonth { get; set; } = "Jan";
        public string BirthDate { get; set; } = "01";
        public string BirthYear { get; set; } = "1931";
        public string Goals { get; set; } = "NA";
        public string FavoriteClasses { get; set; } = "NA";
        public string AppLanguage { get; set; } = "en-US";
        public string Country { get; set; } = "NONE";
        public string Region { get; set; } = "NONE";
        public string City { get; set; } = "NONE";
        public string SignedUpFrom { get; set; } = "Mobile";
        public ServerMessage ServerResponse { get; set; }
    }

    /// <summary>
    /// The app's MessageInfo: the outcome of a request, Message shown to the user as is.
    /// </summary>
    public sealed class ServerMessage
    {
        public bool IsSucceeded { get; set; }
        public string Status => IsSucceeded ? "Succeeded" : "Failed";
        public string UserID { get; set; } = "NA";
        public string Message { get; set; } = "NA";
    }

    public sealed record UserReply(Profile User);

    /// <summary>
    /// The app's GeoInfo: the reply for an IP address and the body of a user's geo update.
    /// </summary>
    public sealed class GeoBody
    {
        public string UserID { get; set; } = "NA";
        public string AppLanguage { get; set; } = "en-US";
        public string Country { get; set; } = "NONE";
        public string Region { get; set; } = "NONE";
        public string City { get; set; } = "NONE";
        public string IPAddress { get; set; } = "NA";
    }

    /// <summary>
    /// The app's UserVideoInfo: a like or a view sent, and what the server keeps per user and video.
    /// </summary>
    public sealed class VideoBody
    {
        public string UserEmail { get; set; } = "NA";
        public string CategoryID { get; set; } = "NA";
        public string VideoID { get; set; } = "NA";
        public string VideoName { get; set; } = "NA";
        public string VideoUrl { get; set; } = "NA";
        public bool LikeVideo { get; set; }
        public int ViewCount { get; set; }
        public double ViewDuration { get; set; }
        public double VideoLength { get; set; }
    }

    /// <summary>
    /// The app's UserTrainerInfo.
    /// </summary>
    public sealed class TrainerBody
    {
        public string UserEmail { get; set; } = "NA";
        public string TrainerID { get; set; } = "NA";
        public string TrainerName { get; set; } = "NA";
        public bool LikeTrainer { get; set; }
    }

    /// <summary>
    /// The app's UserVirtualCoachInfo, as far as the coaching e-mail needs it.
    /// </summary>
    public sealed class CoachBody
    {
        public string UserID { get; set; }
        public string UserName { get; set; }
        public string TrainerName { get; set; }
    }

    /// <summary>
    /// The app's SnapshotInfo: one day of a weekly snapshot.
    /// </summary>
    public sealed class DayBody
    {
        public string DateModified { get; set; }
        public int ViewCount { get; set; }
        public double ViewDuration { get; set; }
        public int CalorieMin { get; set; }
        public int CalorieMax { get; set; }
        public List<string> VideoIDs { get; set; } = new List<string>();
    }

    /// <summary>
    /// The app's IDInfo.
    /// </summary>
    public sealed record IDBody(string ID, string Name, int Sequence);

    /// <summary>
    /// A mail the server "sent": printed on its console and kept in its outbox. Code is the
    /// validation code or temporary password it carries, if any.
    /// </summary>
    public sealed record Mail(string To, string Subject, string Body, string Code);
}
