using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using CylaRen.DB;
using CylaRen.Helpers;
using CylaRen.Models;
using Newtonsoft.Json;

namespace CylaRen.Services
{
    /// <summary>
    /// The app's client of its REST backend. No method throws to its caller: a network, HTTP or
    /// parse failure answers null or false (a list is empty only when the server has no rows).
    /// JSON names are the models' property names. The signed-in user's access token goes as a
    /// Bearer header.
    /// </summary>
    public class RestApi
    {
        public const string DefaultBaseUrl = "http://localhost:5080/";

        static readonly HttpClient client = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };
        static readonly TimeSpan requestTimeout = TimeSpan.FromSeconds(30);

        public static RestApi Instance { get; } = new RestApi();

        /// <summary>
        /// Where the backend is; a host or a test may point it elsewhere.
        /// </summary>
        public static string BaseUrl { get; set; } = DefaultBaseUrl;

        /// <summary>
        /// Token of the last successful LoginAsync; a password change must carry it, so that the
        /// change fails when the current password given with it was wrong.
        /// </summary>
        string _loginToken;

        private RestApi()
        {
        }

        #region app info and catalogue

        /// <summary>
        /// Sets HoldMe's app info and keeps it in AppDB; offline, the one AppDB kept is used.
        /// </summary>
        public async Task<AppInfo> GetAppInfoAsync()
        {
            AppInfo appInfo = await GetAsync<AppInfo>("api/appinfo");
            if (appInfo != null)
            {
                await AppDB.Instance.RepopulateTableAppInfoAsync(appInfo);
            }
            else
            {
                appInfo = await AppDB.Instance.GetAppInfoAsync();
            }

            if (appInfo != null)
            {
                HoldMe.At.PPAppInfo = appInfo;
            }
            return appInfo;
        }

        /// <summary>
        /// True when the server's catalogue version is not the one AppDB holds.
        /// </summary>
        public async Task<bool> ShouldUpdateDBAsync()
        {
            AssetDbVersionInfo serverVersion = await GetCatalogVersionAsync();
            if (serverVersion == null)
            {
                return false;
            }
            AssetDbVersionInfo localVersion = await AppDB.Instance.GetAssetDbVersionAsync();
            return localVersion == null || localVersion.DBversion != serverVersion.DBversion;
        }

        public Task<AssetDbVersionInfo> GetCatalogVersionAsync()
        {
            return GetAsync<AssetDbVersionInfo>("api/catalog/version");
        }

        public async Task<List<AssetInfo>> GetAssetsAsync()
        {
            return (await GetAsync<AssetInfoCollectionsJson>("api/catalog/assets?lang=" + LocalPref.LANGUAGE_CODE_en_US))?.Assets;
        }

        public async Task<List<AssetInfo_zhCN>> GetAssets_zhCN_Async()
        {
            return (await GetAsync<AssetInfo_zhCNCollectionsJson>("api/catalog/assets?lang=" + LocalPref.LANGUAGE_CODE_zh_CN))?.Assets;
        }

        public async Task<List<CategoryNameIDInfo>> GetCategoryNameIDInfosAsync()
        {
            return (await GetAsync<CategoryNameIDInfoCollectionsJson>("api/catalog/categories"))?.CategoryNameIDs;
        }

        public async Task<List<TrainerInfo>> GetTrainerInfosAsync()
        {
            return (await GetAsync<AssetTrainerInfoCollectionsJson>("api/catalog/trainers"))?.AssetTrainers;
        }

        public async Task<List<FilterTagInfo>> GetFilterTagInfosAsync()
        {
            return (await GetAsync<FilterTagInfoCollectionsJson>("api/catalog/filtertags"))?.FilterTags;
        }

        public Task<GeoInfo> GetGeoLocationAsync(string ipAddress)
        {
            if (Util.EmptyOrNA(ipAddress))
            {
                return Task.FromResult<GeoInfo>(null);
            }
            return GetAsync<GeoInfo>("api/geo?ip=" + Uri.EscapeDataString(ipAddress.Trim()));
        }

        #endregion

        #region account

        public async Task<UserInfoResponse> GetUserByUserIdAsync(string userId)
        {
            if (Util.EmptyOrNA(userId))
            {
                return null;
            }
            return Succeeded(await ReadUserAsync(await SendAsync(HttpMethod.Get, UserPath(userId), null)));
        }

        /// <summary>
        /// Lets the server place the signed-in user by the device's IP address.
        /// </summary>
        public async Task<UserInfoResponse> UpdateUserGeoInfoAsync()
        {
            string userId = LocalPref.GetUserID();
            if (Util.EmptyOrNA(userId))
            {
                return null;
            }
            var geo = new GeoInfo { UserID = userId, AppLanguage = LocalPref.LanguageCode, IPAddress = HoldMe.At.DeviceIPAddress };
            return Succeeded(await ReadUserAsync(await SendAsync(HttpMethod.Put, UserPath(userId) + "/geo", geo)));
        }

        /// <summary>
        /// The reply whenever there is one: the caller tells success from ServerResponse.
        /// </summary>
        public async Task<UserInfoResponse> LoginAsync(UserInfo user)
        {
            if (user == null || Util.EmptyOrNA(user.UserID))
            {
                return null;
            }
            _loginToken = null;
            UserInfoResponse resp = await ReadUserAsync(await SendAsync(HttpMethod.Post, "api/users/login", user.ToLoginJson()));
            if (resp?.ServerResponse != null && resp.ServerResponse.IsSucceeded)
            {
                _loginToken = resp.AccessToken;
            }
            return resp;
        }

        /// <summary>
        /// A new account (isNewUser) or an update of the signed-in one, whose new e-mail address
        /// becomes its user id. An update is null unless it succeeded (EditAccountPage takes any
        /// reply as success); a new account gets the reply whenever there is one, so that
        /// SignUpPage shows the server's message. HoldMe holds the reply of a success.
        /// </summary>
        public async Task<UserInfoResponse> RegisterUserAsync(UserInfo user, bool isNewUser)
        {
            if (user == null || (!isNewUser && Util.EmptyOrNA(user.UserID)))
            {
                return null;
            }
            HttpResponseMessage resp = isNewUser
                ? await SendAsync(HttpMethod.Post, "api/users", user)
                : await SendAsync(HttpMethod.Put, UserPath(user.UserID), user);
            UserInfoResponse reply = await ReadUserAsync(resp);
            UserInfoResponse uir = Succeeded(reply);
            if (uir != null)
            {
                HoldMe.At.SetUserInfoResponse(uir);
            }
            return isNewUser ? reply : uir;
        }

        /// <summary>
        /// Sends the token of the last successful LoginAsync, not the stored one.
        /// </summary>
        public async Task<HttpResponseMessage> UpdatePasswordAsync(UserInfo user)
        {
            if (user == null || Util.EmptyOrNA(user.UserID))
            {
                return null;
            }
            var body = new UserInfo { UserID = user.UserID, Password = user.Password };
            HttpResponseMessage resp = await SendAsync(HttpMethod.Put, UserPath(user.UserID) + "/password", body, _loginToken);
            if (resp != null && resp.IsSuccessStatusCode)
            {
                _loginToken = null;
            }
            return resp;
        }

        /// <summary>
        /// The server mails a temporary password. The reply whenever there is one.
        /// </summary>
        public async Task<UserInfoResponse> ResetPW_RequestTempPW(string email)
        {
            if (Util.EmptyOrNA(email))
            {
                return null;
            }
            return await ReadUserAsync(await SendAsync(HttpMethod.Post, UserPath(email) + "/temp-password", null));
        }

        /// <summary>
        /// The new password with the mailed temporary one. The reply whenever there is one.
        /// </summary>
        public async Task<UserInfoResponse> ConfirmTempResetPW_UpdatePasswordAsync(UserInfo ui)
        {
            if (ui == null || Util.EmptyOrNA(ui.UserID))
            {
                return null;
            }
            return await ReadUserAsync(await SendAsync(HttpMethod.Put, UserPath(ui.UserID) + "/password/temp", ui));
        }

        /// <summary>
        /// The server mails a six-digit code.
        /// </summary>
        public async Task<HttpResponseMessage> GetEmailValidationCodeAsync(string email)
        {
            if (Util.EmptyOrNA(email))
            {
                return null;
            }
            return await SendAsync(HttpMethod.Post, UserPath(email) + "/validation-code", null);
        }

        /// <summary>
        /// The code goes in TempPassword; 200 when it is the one mailed.
        /// </summary>
        public async Task<HttpResponseMessage> ValidateEmailAddressAsync(UserInfo info)
        {
            if (info == null || Util.EmptyOrNA(info.UserID))
            {
                return null;
            }
            return await SendAsync(HttpMethod.Post, UserPath(info.UserID) + "/validate-email", info);
        }

        /// <summary>
        /// Sends the "about you" fields of the profile HoldMe holds (AboutMePage puts the pending
        /// choices there); HoldMe then holds the server's reply.
        /// </summary>
        public async Task<UserInfoResponse> UpdateAboutUserAsync()
        {
            string userId = LocalPref.GetUserID();
            UserInfoResponse pending = HoldMe.At.GetUserInfoResponse();
            if (pending == null || Util.EmptyOrNA(userId))
            {
                return null;
            }
            var body = new UserInfo
            {
                UserID = userId,
                Gender = pending.Gender,
                BirthMonth = pending.BirthMonth,
                BirthDate = pending.BirthDate,
                BirthYear = pending.BirthYear,
                Goals = pending.Goals,
                FavoriteClasses = pending.FavoriteClasses
            };
            UserInfoResponse uir = Succeeded(await ReadUserAsync(await SendAsync(HttpMethod.Put, UserPath(userId) + "/about", body)));
            if (uir != null)
            {
                HoldMe.At.SetUserInfoResponse(uir);
            }
            return uir;
        }

        public Task<HttpResponseMessage> RegisterProductAsync(UserInfo ui)
        {
            return SendProductAsync(ui, "/products", new UserInfo { UserID = ui?.UserID, ProductName = ui?.ProductName, ProductSN = ui?.ProductSN, IsCompleteSignUp = ui?.IsCompleteSignUp == true });
        }

        public Task<HttpResponseMessage> RemoveProductAsync(UserInfo ui)
        {
            return SendProductAsync(ui, "/products/remove", new UserInfo { UserID = ui?.UserID, ProductName = ui?.ProductName });
        }

        #endregion

        #region virtual coach and tracking

        /// <summary>
        /// The server mails the signed-in user about coaching with this trainer.
        /// </summary>
        public async Task<bool> SendEmailTrainerVirtualCoachingAsync(string trainerName)
        {
            string email = LocalPref.UserEmail;
            if (Util.EmptyOrNA(email) || Util.EmptyOrNA(trainerName))
            {
                return false;
            }
            var body = new UserVirtualCoachInfo { UserID = email, UserName = LocalPref.FullName, TrainerName = trainerName };
            return IsOk(await SendAsync(HttpMethod.Post, "api/virtualcoach/email", body));
        }

        public async Task<bool> UpdateInterestedInVirtualCoachAsync(UserVirtualCoachInfo info)
        {
            return info != null && IsOk(await SendAsync(HttpMethod.Post, "api/virtualcoach/interest", info));
        }

        public async Task<bool> UpdateAppTrackingAsync(TrackingInfo ti)
        {
            return ti != null && IsOk(await SendAsync(HttpMethod.Post, "api/tracking", ti));
        }

        #endregion

        #region videos and trainers of a user

        /// <summary>
        /// One view of a video; the server counts the views.
        /// </summary>
        public async Task<bool> UpdateViewCountAndViewDurationVideoAsync(UserVideoInfo uvi)
        {
            return uvi != null && !Util.EmptyOrNA(uvi.UserEmail) && IsOk(await SendAsync(HttpMethod.Post, "api/uservideos/view", uvi));
        }

        public async Task<bool> UpdateLikeOrUnlikeVideoAsync(UserVideoInfo uvi)
        {
            return uvi != null && !Util.EmptyOrNA(uvi.UserEmail) && IsOk(await SendAsync(HttpMethod.Post, "api/uservideos/like", uvi));
        }

        public async Task<List<UserVideoInfo>> GetAllUserVideoInfoByUserIDAsync(string userEmail)
        {
            if (Util.EmptyOrNA(userEmail))
            {
                return null;
            }
            return (await GetAsync<UserVideoInfoCollectionsJson>("api/uservideos/" + Escape(userEmail)))?.UserVideos;
        }

        public async Task<UserVideoInfo> GetUserVideoInfoByIDsAsync(string userEmail, string videoID)
        {
            if (Util.EmptyOrNA(userEmail) || Util.EmptyOrNA(videoID))
            {
                return null;
            }
            return await GetAsync<UserVideoInfo>("api/uservideos/" + Escape(userEmail) + "/" + Escape(videoID));
        }

        /// <summary>
        /// The videos this user likes.
        /// </summary>
        public async Task<List<UserVideoInfo>> GetAllFavoriteUserVideoInfoByUserIdAsync(string userEmail)
        {
            if (Util.EmptyOrNA(userEmail))
            {
                return null;
            }
            return (await GetAsync<UserVideoInfoCollectionsJson>("api/uservideos/" + Escape(userEmail) + "?favorites=true"))?.UserVideos;
        }

        /// <summary>
        /// Video ids, most viewed first.
        /// </summary>
        public async Task<List<string>> GetPopularVideoIDsAsync()
        {
            var ids = (await GetAsync<IDInfoCollectionsJson>("api/videos/popular"))?.IDs;
            return ids?.OrderBy(i => i.Sequence).Select(i => i.ID).ToList();
        }

        /// <summary>
        /// This week and last week of the user; also becomes HoldMe's weekly snapshot.
        /// </summary>
        public async Task<WeeklySnapshotInfo> GetWeeklySnapshotAsync(string userEmail)
        {
            if (Util.EmptyOrNA(userEmail))
            {
                return null;
            }
            var snapshots = (await GetAsync<SnapshotInfoCollectionsJson>("api/snapshots/" + Escape(userEmail) + "/weekly"))?.Snapshots;
            if (snapshots == null)
            {
                return null;
            }

            snapshots.TryGetValue("SnapshotPrevWeek", out var prevWeek);
            snapshots.TryGetValue("SnapshotThisWeek", out var thisWeek);
            var weekly = new WeeklySnapshotInfo
            {
                SnapshotPrevWeek = prevWeek ?? new Dictionary<string, SnapshotInfo>(),
                SnapshotThisWeek = thisWeek ?? new Dictionary<string, SnapshotInfo>()
            };
            HoldMe.At.MyWeeklySnapshotInfo = weekly;
            return weekly;
        }

        public async Task<bool> UpdateLikeOrUnlikeTrainerAsync(UserTrainerInfo ui)
        {
            return ui != null && !Util.EmptyOrNA(ui.UserEmail) && IsOk(await SendAsync(HttpMethod.Post, "api/usertrainers/like", ui));
        }

        public async Task<List<UserTrainerInfo>> GetAllUserTrainerInfoByUserIdAsync(string userEmail)
        {
            if (Util.EmptyOrNA(userEmail))
            {
                return null;
            }
            return (await GetAsync<UserTrainerInfoCollectionsJson>("api/usertrainers/" + Escape(userEmail)))?.UserTrainers;
        }

        public async Task<UserTrainerInfo> GetUserTrainerInfoByIDsAsync(string userEmail, string trainerID)
        {
            if (Util.EmptyOrNA(userEmail) || Util.EmptyOrNA(trainerID))
            {
                return null;
            }
            return await GetAsync<UserTrainerInfo>("api/usertrainers/" + Escape(userEmail) + "/" + Escape(trainerID));
        }

        #endregion

        #region HTTP

        /// <summary>
        /// A product registered or removed: then HoldMe holds the fresh profile, so the page
        /// redraws the products the server has.
        /// </summary>
        async Task<HttpResponseMessage> SendProductAsync(UserInfo ui, string path, UserInfo body)
        {
            if (ui == null || Util.EmptyOrNA(ui.UserID))
            {
                return null;
            }
            HttpResponseMessage resp = await SendAsync(HttpMethod.Post, UserPath(ui.UserID) + path, body);
            if (IsOk(resp))
            {
                UserInfoResponse fresh = await GetUserByUserIdAsync(ui.UserID);
                if (fresh != null)
                {
                    HoldMe.At.SetUserInfoResponse(fresh);
                }
            }
            return resp;
        }

        /// <summary>
        /// The parsed reply of a 2xx GET; null otherwise (404 included).
        /// </summary>
        async Task<T> GetAsync<T>(string path) where T : class
        {
            HttpResponseMessage resp = await SendAsync(HttpMethod.Get, path, null);
            return IsOk(resp) ? await ParseAsync<T>(resp) : null;
        }

        /// <summary>
        /// A request with the signed-in user's access token.
        /// </summary>
        Task<HttpResponseMessage> SendAsync(HttpMethod method, string path, object body)
        {
            return SendAsync(method, path, body, LocalPref.GetAccessToken());
        }

        /// <summary>
        /// The response, its body read, or null when the server could not be reached in time.
        /// A token that is null, empty or "NA" is not sent.
        /// </summary>
        async Task<HttpResponseMessage> SendAsync(HttpMethod method, string path, object body, string accessToken)
        {
            try
            {
                var request = new HttpRequestMessage(method, BaseUrl.TrimEnd('/') + "/" + path);
                if (body != null)
                {
                    request.Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
                }
                if (Util.NotEmptyNotNA(accessToken))
                {
                    request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
                }

                using (var cts = new CancellationTokenSource(requestTimeout))
                {
                    HttpResponseMessage resp = await client.SendAsync(request, cts.Token);
                    await resp.Content.LoadIntoBufferAsync();
                    return resp;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        static async Task<T> ParseAsync<T>(HttpResponseMessage resp) where T : class
        {
            try
            {
                return JsonConvert.DeserializeObject<T>(await resp.Content.ReadAsStringAsync());
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// The user of a {"User": ...} reply, whatever the status; null when there is none.
        /// </summary>
        static async Task<UserInfoResponse> ReadUserAsync(HttpResponseMessage resp)
        {
            return resp == null ? null : (await ParseAsync<UserInfoResponseJson>(resp))?.User;
        }

        /// <summary>
        /// The user unless the server said it failed.
        /// </summary>
        static UserInfoResponse Succeeded(UserInfoResponse uir)
        {
            return uir != null && (uir.ServerResponse == null || uir.ServerResponse.IsSucceeded) ? uir : null;
        }

        static bool IsOk(HttpResponseMessage resp)
        {
            return resp != null && resp.IsSuccessStatusCode;
        }

        static string UserPath(string userId)
        {
            return "api/users/" + Escape(userId);
        }

        static string Escape(string s)
        {
            return Uri.EscapeDataString(s.Trim());
        }

        #endregion
    }
}
