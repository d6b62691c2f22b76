// Stand-in for the app's REST backend: the in-memory state (accounts, tokens, likes, views,
// records, outbox) and the answer to each request. Nothing is kept after the process ends.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text.Json.Nodes;
using CylaRen.Helpers;
using Microsoft.AspNetCore.Http;

namespace CylaRen.Server
{
    public sealed class Backend
    {
        sealed class Account
        {
            public string UserID;
            public string Password;
            public string TempPassword = "NA";
            public string ValidationCode = "NA";
            public bool IsEmailValidated;
            public Profile Profile = new Profile();
        }

        sealed class View
        {
            public string UserID;
            public string VideoID;
            public string CategoryID;
            public DateTime Day;
            public double Minutes;
            public double Length;
        }

        readonly object _lock = new object();
        readonly Dictionary<string, Account> _accounts = new Dictionary<string, Account>();
        readonly Dictionary<string, string> _tokens = new Dictionary<string, string>();
        readonly Dictionary<string, Dictionary<string, VideoBody>> _videos = new Dictionary<string, Dictionary<string, VideoBody>>();
        readonly Dictionary<string, Dictionary<string, TrainerBody>> _trainers = new Dictionary<string, Dictionary<string, TrainerBody>>();
        readonly List<View> _views = new List<View>();
        readonly List<Mail> _outbox = new List<Mail>();
        readonly List<JsonNode> _tracking = new List<JsonNode>();
        readonly List<JsonNode> _coachRequests = new List<JsonNode>();

        public Backend(Catalog catalog)
        {
            Catalog = catalog;
        }

        public Catalog Catalog { get; }

        /// <summary>
        /// Every mail sent so far, oldest first.
        /// </summary>
        public IReadOnlyList<Mail> Outbox
        {
            get { lock (_lock) { return _outbox.ToList(); } }
        }

        /// <summary>
        /// The code (validation code or temporary password) of the last mail to this address, or null.
        /// </summary>
        public string LastCodeSentTo(string email)
        {
            lock (_lock)
            {
                return _outbox.LastOrDefault(m => m.To == Key(email) && m.Code != null)?.Code;
            }
        }

        public IReadOnlyList<JsonNode> TrackingRecords
        {
            get { lock (_lock) { return _tracking.ToList(); } }
        }

        public IReadOnlyList<JsonNode> VirtualCoachRequests
        {
            get { lock (_lock) { return _coachRequests.ToList(); } }
        }

        #region accounts

        public IResult Register(UserBody b)
        {
            lock (_lock)
            {
                string id = Key(IsSet(b.Email) ? b.Email : b.UserID);
                if (!IsSet(id) || !IsSet(b.Password))
                {
                    return Failed("An e-mail address and a password are needed.");
                }
                if (_accounts.ContainsKey(id))
                {
                    return Failed("An account with this e-mail address already exists.");
                }

                var account = new Account { UserID = id, Password = b.Password };
                var p = account.Profile;
                p.NameFull = Pick(b.NameFull, p.NameFull);
                p.UserType = Pick(b.UserType, p.UserType);
                p.AppLanguage = Pick(b.AppLanguage, p.AppLanguage);
                p.SignedUpFrom = Pick(b.AppFrom, p.SignedUpFrom);
                p.Country = Pick(b.Country, p.Country);
                p.Region = Pick(b.Region, p.Region);
                p.City = Pick(b.City, p.City);
                _accounts[id] = account;
                return Succeeded(account, NewToken(id), "Your account was created.");
            }
        }

        public IResult Login(UserBody b)
        {
            lock (_lock)
            {
                if (_accounts.TryGetValue(Key(b.UserID), out var account) && IsSet(b.Password) && b.Password == account.Password)
                {
                    return Succeeded(account, NewToken(account.UserID), "Signed in.");
                }
                return Failed("The e-mail address or the password is not correct.");
            }
        }

        public IResult GetUser(string userId)
        {
            lock (_lock)
            {
                return _accounts.TryGetValue(Key(userId), out var account) ? Succeeded(account, null, "OK") : Results.NotFound();
            }
        }

        /// <summary>
        /// Name, user type, language and e-mail address; a new address becomes the user id.
        /// </summary>
        public IResult UpdateUser(string userId, UserBody b, string bearer)
        {
            lock (_lock)
            {
                var denied = Owned(userId, bearer, out var account);
                if (denied != null)
                {
                    return denied;
                }

                string newId = IsSet(b.Email) ? Key(b.Email) : account.UserID;
                if (newId != account.UserID)
                {
                    if (_accounts.ContainsKey(newId))
                    {
                        return Failed("Another account uses this e-mail address.");
                    }
                    Rename(account, newId);
                }

                var p = account.Profile;
                p.NameFull = Pick(b.NameFull, p.NameFull);
                p.UserType = Pick(b.UserType, p.UserType);
                p.AppLanguage = Pick(b.AppLanguage, p.AppLanguage);
                return Succeeded(account, NewToken(account.UserID), "Your account was updated.");
            }
        }

        public IResult UpdateGeo(string userId, GeoBody g, string remoteAddress)
        {
            lock (_lock)
            {
                if (!_accounts.TryGetValue(Key(userId), out var account))
                {
                    return Results.NotFound();
                }
                var geo = Catalog.Geo(IsSet(g.IPAddress) ? g.IPAddress : remoteAddress);
                account.Profile.Country = geo.Country;
                account.Profile.Region = geo.Region;
                account.Profile.City = geo.City;
                return Succeeded(account, null, "OK");
            }
        }

        /// <summary>
        /// Needs a token of this user from a sign-in; every token of the user ends with the change.
        /// </summary>
        public IResult ChangePassword(string userId, UserBody b, string bearer)
        {
            lock (_lock)
            {
                var denied = Owned(userId, bearer, out var account);
                if (denied != null)
                {
                    return denied;
                }
                if (!IsSet(b.Password))
                {
                    return Results.BadRequest();
                }
                account.Password = b.Password;
                RevokeTokens(account.UserID);
                return Results.Ok();
            }
        }

        public IResult SendTempPassword(string email)
        {
            lock (_lock)
            {
                if (!_accounts.TryGetValue(Key(email), out var account))
                {
                    return Failed("No account uses this e-mail address.");
                }
                string temp = NewTempPassword();
                account.TempPassword = FileCryptor.GetInstance.EncryptDES(temp);
                Send(account.UserID, "Your temporary password", "Your temporary password is " + temp, temp);
                return Succeeded(account, null, "A temporary password was sent to " + account.UserID + ".");
            }
        }

        public IResult ResetWithTempPassword(string userId, UserBody b)
        {
            lock (_lock)
            {
                if (!_accounts.TryGetValue(Key(userId), out var account) || !IsSet(account.TempPassword) || b.TempPassword != account.TempPassword)
                {
                    return Failed("The temporary password is not correct.");
                }
                if (!IsSet(b.Password))
                {
                    return Failed("A new password is needed.");
                }
                account.Password = b.Password;
                account.TempPassword = "NA";
                RevokeTokens(account.UserID);
                return Succeeded(account, null, "Your password was changed.");
            }
        }

        public IResult SendValidationCode(string email)
        {
            lock (_lock)
            {
                if (!_accounts.TryGetValue(Key(email), out var account))
                {
                    return Results.NotFound();
                }
                account.ValidationCode = RandomNumberGenerator.GetInt32(0, 1000000).ToString("D6", CultureInfo.InvariantCulture);
                Send(account.UserID, "Your validation code", "Your validation code is " + account.ValidationCode, account.ValidationCode);
                return Results.Ok();
            }
        }

        public IResult ValidateEmail(string userId, UserBody b)
        {
            lock (_lock)
            {
                if (!_accounts.TryGetValue(Key(userId), out var account))
                {
                    return Results.NotFound();
                }
                if (!IsSet(account.ValidationCode) || b.TempPassword?.Trim() != account.ValidationCode)
                {
                    return Results.BadRequest();
                }
                account.IsEmailValidated = true;
                account.ValidationCode = "NA";
                return Results.Ok();
            }
        }

        /// <summary>
        /// The "about you" fields; Goals and FavoriteClasses are comma lists of the app's English keys.
        /// </summary>
        public IResult UpdateAbout(string userId, UserBody b, string bearer)
        {
            lock (_lock)
            {
                var denied = Owned(userId, bearer, out var account);
                if (denied != null)
                {
                    return denied;
                }
                var p = account.Profile;
                p.Gender = Pick(b.Gender, p.Gender);
                p.BirthMonth = Pick(b.BirthMonth, p.BirthMonth);
                p.BirthDate = Pick(b.BirthDate, p.BirthDate);
                p.BirthYear = Pick(b.BirthYear, p.BirthYear);
                p.Goals = Pick(b.Goals, p.Goals);
                p.FavoriteClasses = Pick(b.FavoriteClasses, p.FavoriteClasses);
                return Succeeded(account, null, "Your profile was updated.");
            }
        }

        /// <summary>
        /// ProductName becomes a comma list of "Name[SN]" (or "Name"); a name registered again
        /// replaces its entry. "NA" (model not known) only marks the sign-up complete.
        /// </summary>
        public IResult AddProduct(string userId, UserBody b, string bearer)
        {
            lock (_lock)
            {
                var denied = Owned(userId, bearer, out var account);
                if (denied != null)
                {
                    return denied;
                }
                var p = account.Profile;
                string name = b.ProductName?.Trim();
                if (IsSet(name))
                {
                    string sn = b.ProductSN?.Trim();
                    var products = Products(p.ProductName).Where(e => !SameProduct(e, name)).ToList();
                    products.Add(IsSet(sn) ? name + "[" + sn + "]" : name);
                    p.ProductName = string.Join(",", products);
                    p.ProductSN = IsSet(sn) ? sn : p.ProductSN;
                }
                p.IsCompleteSignUp = p.IsCompleteSignUp || b.IsCompleteSignUp;
                return Succeeded(account, null, "The product was registered.");
            }
        }

        public IResult RemoveProduct(string userId, UserBody b, string bearer)
        {
            lock (_lock)
            {
                var denied = Owned(userId, bearer, out var account);
                if (denied != null)
                {
                    return denied;
                }
                var p = account.Profile;
                var products = Products(p.ProductName);
                string name = b.ProductName?.Trim();
                if (!IsSet(name) || !products.Any(e => SameProduct(e, name)))
                {
                    return Results.NotFound();
                }
                products.RemoveAll(e => SameProduct(e, name));
                p.ProductName = products.Count > 0 ? string.Join(",", products) : "NA";
                return Succeeded(account, null, "The product was removed.");
            }
        }

        #endregion

        #region virtual coach and tracking

        public IResult SendCoachingMail(CoachBody c)
        {
            lock (_lock)
            {
                if (!IsSet(c.UserID) || !IsSet(c.TrainerName))
                {
                    return Results.BadRequest();
                }
                Send(Key(c.UserID), "Virtual coaching with " + c.TrainerName,
                    "Hello " + c.UserName + ", " + c.TrainerName + " will contact you about virtual coaching.", null);
                return Results.Ok();
            }
        }

        public IResult RecordCoachInterest(JsonNode body)
        {
            lock (_lock)
            {
                _coachRequests.Add(body);
                return Results.Ok();
            }
        }

        public IResult RecordTracking(JsonNode body)
        {
            lock (_lock)
            {
                _tracking.Add(body);
                return Results.Ok();
            }
        }

        #endregion

        #region videos and trainers of a user

        /// <summary>
        /// One view: the server counts it and adds its minutes, and keeps it, dated by the
        /// US-Central day, for the weekly snapshot and the popular list.
        /// </summary>
        public IResult RecordView(VideoBody v)
        {
            lock (_lock)
            {
                if (!IsSet(v.UserEmail) || !IsSet(v.VideoID))
                {
                    return Results.BadRequest();
                }
                var record = VideoOf(Key(v.UserEmail), v);
                record.ViewCount = Math.Min(record.ViewCount + 1, short.MaxValue);
                record.ViewDuration = Math.Round(record.ViewDuration + v.ViewDuration, 2);
                record.VideoLength = v.VideoLength;
                _views.Add(new View
                {
                    UserID = Key(v.UserEmail),
                    VideoID = v.VideoID.Trim(),
                    CategoryID = v.CategoryID,
                    Day = UsCentralToday(),
                    Minutes = v.ViewDuration,
                    Length = v.VideoLength
                });
                return Results.Ok();
            }
        }

        public IResult RecordVideoLike(VideoBody v)
        {
            lock (_lock)
            {
                if (!IsSet(v.UserEmail) || !IsSet(v.VideoID))
                {
                    return Results.BadRequest();
                }
                VideoOf(Key(v.UserEmail), v).LikeVideo = v.LikeVideo;
                return Results.Ok();
            }
        }

        public IResult ListVideos(string email, bool favoritesOnly)
        {
            lock (_lock)
            {
                var list = _videos.TryGetValue(Key(email), out var videos) ? videos.Values.ToList() : new List<VideoBody>();
                if (favoritesOnly)
                {
                    list = list.Where(r => r.LikeVideo).ToList();
                }
                return Results.Ok(new { UserVideos = list });
            }
        }

        public IResult GetVideo(string email, string videoId)
        {
            lock (_lock)
            {
                if (_videos.TryGetValue(Key(email), out var videos) && videos.TryGetValue(videoId.Trim(), out var record))
                {
                    return Results.Ok(record);
                }
                return Results.NotFound();
            }
        }

        /// <summary>
        /// Video ids by number of views, most viewed first, at most 20.
        /// </summary>
        public IResult PopularVideos()
        {
            lock (_lock)
            {
                var ids = _views.GroupBy(w => w.VideoID)
                    .OrderByDescending(g => g.Count())
                    .Take(20)
                    .Select((g, i) => new IDBody(g.Key, NameOf(g.Key), i + 1))
                    .ToList();
                return Results.Ok(new { IDs = ids });
            }
        }

        /// <summary>
        /// This week and last week, Monday to Sunday of the US-Central date, one "yyyy-MM-dd" entry
        /// per day. Like the app, it counts HomeUser views of at least half the video's length.
        /// </summary>
        public IResult WeeklySnapshot(string email)
        {
            lock (_lock)
            {
                DateTime today = UsCentralToday();
                DateTime monday = today.AddDays(-(((int)today.DayOfWeek + 6) % 7));
                var snapshots = new Dictionary<string, Dictionary<string, DayBody>>
                {
                    { "SnapshotPrevWeek", Week(Key(email), monday.AddDays(-7)) },
                    { "SnapshotThisWeek", Week(Key(email), monday) }
                };
                return Results.Ok(new { Snapshots = snapshots });
            }
        }

        public IResult RecordTrainerLike(TrainerBody t)
        {
            lock (_lock)
            {
                if (!IsSet(t.UserEmail) || !IsSet(t.TrainerID))
                {
                    return Results.BadRequest();
                }
                string id = Key(t.UserEmail);
                if (!_trainers.TryGetValue(id, out var trainers))
                {
                    _trainers[id] = trainers = new Dictionary<string, TrainerBody>();
                }
                trainers[t.TrainerID.Trim()] = new TrainerBody { UserEmail = id, TrainerID = t.TrainerID.Trim(), TrainerName = t.TrainerName, LikeTrainer = t.LikeTrainer };
                return Results.Ok();
            }
        }

        public IResult ListTrainers(string email)
        {
            lock (_lock)
            {
                var list = _trainers.TryGetValue(Key(email), out var trainers) ? trainers.Values.ToList() : new List<TrainerBody>();
                return Results.Ok(new { UserTrainers = list });
            }
        }

        public IResult GetTrainer(string email, string trainerId)
        {
            lock (_lock)
            {
                if (_trainers.TryGetValue(Key(email), out var trainers) && trainers.TryGetValue(trainerId.Trim(), out var record))
                {
                    return Results.Ok(record);
                }
                return Results.NotFound();
            }
        }

        #endregion

        #region helpers

        static bool IsSet(string s)
        {
            return !string.IsNullOrWhiteSpace(s) && s.Trim() != "NA";
        }

        static string Pick(string value, string current)
        {
            return IsSet(value) ? value.Trim() : current;
        }

        static string Key(string userId)
        {
            return (userId ?? string.Empty).Trim().ToLowerInvariant();
        }

        static DateTime UsCentralToday()
        {
            // The app's US-Central date, standard or daylight time as the date requires.
            return TimeZoneInfo.ConvertTimeBySystemTimeZoneId(DateTime.UtcNow, "America/Chicago").Date;
        }

        static List<string> Products(string productName)
        {
            return (productName ?? string.Empty).Split(',').Select(e => e.Trim()).Where(IsSet).ToList();
        }

        static bool SameProduct(string entry, string name)
        {
            int i = entry.IndexOf('[');
            return string.Equals(i >= 0 ? entry.Substring(0, i) : entry, name, StringComparison.OrdinalIgnoreCase);
        }

        static string NewTempPassword()
        {
            // One upper and one lower case letter first, so it passes the app's password rule.
            const string upper = "ABCDEFGHJKLMNPQRSTUVWXYZ", lower = "abcdefghijkmnpqrstuvwxyz", all = upper + lower + "23456789";
            var chars = new char[10];
            chars[0] = upper[RandomNumberGenerator.GetInt32(upper.Length)];
            chars[1] = lower[RandomNumberGenerator.GetInt32(lower.Length)];
            for (int i = 2; i < chars.Length; i++)
            {
                chars[i] = all[RandomNumberGenerator.GetInt32(all.Length)];
            }
            return new string(chars);
        }

        static IResult Failed(string message)
        {
            return Results.Ok(new UserReply(new Profile { ServerResponse = new ServerMessage { IsSucceeded = false, Message = message } }));
        }

        static IResult Succeeded(Account account, string token, string message)
        {
            var reply = account.Profile with
            {
                AccessToken = token,
                ServerResponse = new ServerMessage { IsSucceeded = true, UserID = account.UserID, Message = message }
            };
            return Results.Ok(new UserReply(reply));
        }

        string NewToken(string userId)
        {
            string token = Convert.ToHexString(RandomNumberGenerator.GetBytes(24));
            _tokens[token] = userId;
            return token;
        }

        /// <summary>
        /// The account of userId, when bearer is one of its tokens; else the reply to give
        /// (not found, or unauthorized).
        /// </summary>
        IResult Owned(string userId, string bearer, out Account account)
        {
            if (!_accounts.TryGetValue(Key(userId), out account))
            {
                return Results.NotFound();
            }
            return bearer != null && _tokens.TryGetValue(bearer, out var id) && id == account.UserID ? null : Results.Unauthorized();
        }

        void RevokeTokens(string userId)
        {
            foreach (var token in _tokens.Where(t => t.Value == userId).Select(t => t.Key).ToList())
            {
                _tokens.Remove(token);
            }
        }

        void Rename(Account account, string newId)
        {
            string oldId = account.UserID;
            _accounts.Remove(oldId);
            _accounts[newId] = account;
            account.UserID = newId;
            foreach (var token in _tokens.Where(t => t.Value == oldId).Select(t => t.Key).ToList())
            {
                _tokens[token] = newId;
            }
            if (_videos.Remove(oldId, out var videos))
            {
                _videos[newId] = videos;
                videos.Values.ToList().ForEach(r => r.UserEmail = newId);
            }
            if (_trainers.Remove(oldId, out var trainers))
            {
                _trainers[newId] = trainers;
                trainers.Values.ToList().ForEach(r => r.UserEmail = newId);
            }
            _views.Where(w => w.UserID == oldId).ToList().ForEach(w => w.UserID = newId);
        }

        /// <summary>
        /// Mail is only added to the in-memory outbox and written to the console; nothing is
        /// delivered to the address.
        /// </summary>
        void Send(string to, string subject, string body, string code)
        {
            _outbox.Add(new Mail(to, subject, body, code));
            Console.WriteLine("MAIL to " + to + ": " + subject + " - " + body);
        }

        VideoBody VideoOf(string userId, VideoBody sent)
        {
            if (!_videos.TryGetValue(userId, out var videos))
            {
                _videos[userId] = videos = new Dictionary<string, VideoBody>();
            }
            string videoId = sent.VideoID.Trim();
            if (!videos.TryGetValue(videoId, out var record))
            {
                videos[videoId] = record = new VideoBody { UserEmail = userId, VideoID = videoId };
            }
            record.CategoryID = Pick(sent.CategoryID, record.CategoryID);
            record.VideoName = Pick(sent.VideoName, record.VideoName);
            record.VideoUrl = Pick(sent.VideoUrl, record.VideoUrl);
            return record;
        }

        string NameOf(string videoId)
        {
            return _videos.Values.Select(v => v.TryGetValue(videoId, out var r) ? r.VideoName : null).FirstOrDefault(IsSet) ?? "NA";
        }

        Dictionary<string, DayBody> Week(string userId, DateTime monday)
        {
            var week = new Dictionary<string, DayBody>();
            for (int d = 0; d < 7; d++)
            {
                DateTime day = monday.AddDays(d);
                var views = _views.Where(w => w.UserID == userId && w.Day == day &&
                    string.Equals(w.CategoryID, "HomeUser", StringComparison.OrdinalIgnoreCase) &&
                    w.Minutes >= w.Length / 2).ToList();
                string key = day.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
                week[key] = new DayBody
                {
                    DateModified = key,
                    ViewCount = views.Count,
                    ViewDuration = Math.Round(views.Sum(w => w.Minutes), 2),
                    VideoIDs = views.Select(w => w.VideoID).Distinct().ToList()
                };
            }
            return week;
        }

        #endregion
    }
}
