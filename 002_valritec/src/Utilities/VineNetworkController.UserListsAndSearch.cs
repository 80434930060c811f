/*
 * Builds request addresses for user lists, profiles, post likes and reposts, search and
 * notification counts by joining base and path constants with the given ids, then passes each to
 * IssueGetRequest with a forceRefresh choice. Paged lists add the page number and a fixed size
 * from VineConstants.GLOBAL_SIZE. The shared MyProfileUpdated flag turns the next request for the
 * signed-in profile into a forced refresh.
 */
using System;
using System.Threading.Tasks;
using valritec.Models;
using jallevo;

namespace valritec.Utilities
{
   public partial class VineNetworkController : VineNetworkControllerBase
   {
      #region Users

      /// <summary>
      /// The page number goes in unchanged, so for page 2 the query reads ?page=2&amp;size=
      /// followed by GLOBAL_SIZE; GetUserFollowing differs only in its path constant.
      /// </summary>
      public async Task<VineBaseServerResponse<VineUserListData>> GetUserFollowers(string userId, int pageNumber, bool forceRefresh = false)
      {
         return await IssueGetRequest<VineUserListData>(
             new Uri(BASE_URL + USERS_URL + "/" + userId + FOLLOWERS_URL + "?page=" + pageNumber + "&size=" + VineConstants.GLOBAL_SIZE), forceRefresh: forceRefresh);
      }

      public async Task<VineBaseServerResponse<VineUserListData>> GetUserFollowing(string userId, int pageNumber, bool forceRefresh = false)
      {
         return await IssueGetRequest<VineUserListData>(
             new Uri(BASE_URL + USERS_URL + "/" + userId + FOLLOWING_URL + "?page=" + pageNumber + "&size=" + VineConstants.GLOBAL_SIZE), forceRefresh: forceRefresh);
      }

      /// <summary>
      /// The caller picks the response type T; the id follows USER_PROFILE_URL and a slash.
      /// </summary>
      public async Task<VineBaseServerResponse<T>> GetUser<T>(string userId, bool forceRefresh = false)
      {
         return await IssueGetRequest<T>(
             new Uri(BASE_URL + USER_PROFILE_URL + "/" + userId), forceRefresh: forceRefresh);
      }

      public async Task<VineBaseServerResponse<VineProfileData>> GetMyUserInformation(bool forceRefresh = false)
      {
         // The flag is cleared as it is read, so only the first call after it is set forces a
         // refresh; later calls use the caller's forceRefresh.
         if(MyProfileUpdated)
         {
            forceRefresh = true;
            MyProfileUpdated = false;
         }

         return await IssueGetRequest<VineProfileData>(
             new Uri(BASE_URL + USERS_URL + "/" + ME_URL), true, forceRefresh: forceRefresh);
      }

      #endregion

      #region Posts      

      /// <summary>
      /// The post id follows POSTS_URL with no slash added, unlike the user calls above.
      /// </summary>
      public async Task<VineBaseServerResponse<VineUserListData>> GetLikes(string postId, int pageNumber, bool forceRefresh = false)
      {
         return await IssueGetRequest<VineUserListData>(
             new Uri(BASE_URL + POSTS_URL + postId + LIKES_URL + "?page=" + pageNumber + "&size=" + VineConstants.GLOBAL_SIZE), forceRefresh: forceRefresh);
      }

      public async Task<VineBaseServerResponse<VineUserListData>> GetReposts(string postId, int pageNumber, bool forceRefresh = false)
      {
         return await IssueGetRequest<VineUserListData>(
             new Uri(BASE_URL + POSTS_URL + postId + REPOSTS_URL + "?page=" + pageNumber + "&size=" + VineConstants.GLOBAL_SIZE), forceRefresh: forceRefresh);
      }

      #endregion

      #region Search

      /// <summary>
      /// The term is appended as given, and every search is forced fresh.
      /// </summary>
      public async Task<VineBaseServerResponse<VineUserSearchResultList>> SearchUsers(string searchTerm)
      {
         return await IssueGetRequest<VineUserSearchResultList>(
             new Uri(BASE_URL + USERS_URL + SEARCH_URL + searchTerm), forceRefresh: true);
      }

      public async Task<VineBaseServerResponse<VineAuthData>> SearchTags(string tag, bool forceRefresh = false)
      {
         return await IssueGetRequest<VineAuthData>(
             new Uri(BASE_URL + TAGS_URL + tag), forceRefresh: forceRefresh);
      }

      #endregion

      #region Notifications

      /// <summary>
      /// Counts are always requested with forceRefresh set.
      /// </summary>
      public async Task<VineBaseServerResponse<VineAuthData>> GetNotificationsCount(string userId)
      {
         return await IssueGetRequest<VineAuthData>(
             new Uri(BASE_URL + USER_TIMELINE_URL + userId + NOTIFICATIONS_COUNT_URL), forceRefresh: true);
      }

      #endregion

   }
}
