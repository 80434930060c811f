/*
 * Windows Phone background agent that refreshes the app's live tiles. OnInvoke returns early when
 * no auth key is stored; otherwise it updates the main tile from the first graph record and sorts
 * each secondary tile into a dictionary by the query key in its navigation URI. It then deletes
 * stale tile directories whose names match no parsed id, and refreshes user, channel and tag tiles
 * from the network. Each tile update gets its own wait handle, and the agent blocks on all of them
 * before the finally block calls NotifyComplete. Each loop stops starting new tiles once memory
 * headroom or the time budget runs out.
 */
namespace syterex_scheduler
{
	using System;
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.IO.IsolatedStorage;
	using System.Linq;
	using System.Threading;
	using System.Web;
	using System.Windows;
	using Microsoft.Phone.Info;
	using Microsoft.Phone.Scheduler;
	using Microsoft.Phone.Shell;
	using valritec.Models;
	using valritec.Utilities;
	using jallevo;

	/// <summary>
	/// Defines the <see cref="ScheduledAgent" />
	/// </summary>
	public class ScheduledAgent : ScheduledTaskAgent
	{
		/// <summary>
		/// Attaches the handler through the dispatcher, so the subscription happens on the UI
		/// thread after the type is first used.
		/// </summary>
		static ScheduledAgent()
		{
			Deployment.Current
				.Dispatcher
				.BeginInvoke(() =>
				{
					Application.Current.UnhandledException += UnhandledException;
				});
		}

		/// <summary>
		/// Only breaks into an attached debugger; e.Handled is left unset, so the exception is not
		/// marked as handled.
		/// </summary>
		static void UnhandledException(object sender, ApplicationUnhandledExceptionEventArgs e)
		{
			if (Debugger.IsAttached)
			{
				Debugger.Break();
			}
		}

		protected override async void OnInvoke(ScheduledTask task)
		{
			// New tile work stops after 25 seconds.
			const long TIME_LIMIT_MILLISECONDS = 25000L;

			// Elapsed time counts from the start of the invocation, so network waits before the
			// loops also use up the 25-second budget.
			var stopWatch = new Stopwatch();
			stopWatch.Start();

			var isUpdated = false;
			var waitObjects = new List<WaitHandle>();

			try
			{

				// Without a stored key there is no account whose feeds could be fetched.
				if (VineAuthData.Key == null || VineAuthData.Key.Equals(string.Empty))
				{
					NotifyComplete();
					return;
				}

				// The one with NO navigationUri should be the scheduled tile (the first one)
				// We skip it Skip(1) but relalize we can delete the scheduled tile from the agent. 
				// This could be useful
				var navigationUris = ShellTile
								  .ActiveTiles
								  .Skip(1) // The one with absolutely no navigation uri should be the App or the live tile
								  .Select(t => t.NavigationUri);

				var usersTags = new Dictionary<string, string>(); // user id
				var channelsTags = new Dictionary<string, string>(); // channel id
				var tagsTags = new Dictionary<string, string>(); // tag without hash
				var searchTagsTags = new Dictionary<string, string>(); // tag without hash from search
				var searchPeopleTags = new Dictionary<string, string>(); // people search

				// Only the first record drives the main tile; a null response, null data or zero
				// records leave it unchanged.
				var response = await VineNetworkController.GetGraph<TileTimelineData>(1, VineConstants.PAGE_DEFAULT, true);

				if (response != null && response.Data != null)
				{
					if (response.Data.Records.Count() != 0)
					{
						var item = response.Data.Records.First();

						// The handle starts unsignaled and goes into waitObjects, so the final
						// WaitAll holds the agent open until the tile update signals it.
						var handle = new EventWaitHandle(false, EventResetMode.AutoReset);
						waitObjects.Add(handle);
						Tile.UpdateMainTile(handle, item.ThumbnailUrl, item.Description, item.Username, -1);
					}
				}

				// Collecting, waiting for finalizers, then collecting again also reclaims objects
				// that were freed only by finalizers, which matters under the memory check used in
				// the loops.
				System.GC.Collect();
				System.GC.WaitForPendingFinalizers();
				System.GC.Collect();

				// loop over secondary tiles
				foreach (var navUri in navigationUris)
				{
					// Added it in order to be able to parse the QueryString
					var completeNavUri = new Uri(new Uri("http://localhost"), navUri);
					// Get the value of the id parameter
					var queryString = HttpUtility.ParseQueryString(completeNavUri.Query);

					// let's organize by different queries
					if (queryString.AllKeys.Contains(VineConstants.KEY_USER_ID))
					{
						// Key is the query value and value is the tile's relative URI; only the
						// first matching key in the else-if chain counts, and two tiles with the
						// same id make Add throw, ending the run after the finally block.
						usersTags.Add(queryString[VineConstants.KEY_USER_ID], navUri + "");
					}
					else if (queryString.AllKeys.Contains(VineConstants.KEY_CHANNEL))
					{
						channelsTags.Add(queryString[VineConstants.KEY_CHANNEL], navUri + "");
					}
					else if (queryString.AllKeys.Contains(VineConstants.KEY_TAG))
					{
						tagsTags.Add(queryString[VineConstants.KEY_TAG], navUri + "");
					}
					else if (queryString.AllKeys.Contains(VineConstants.KEY_TAG_SEARCH))
					{
						searchTagsTags.Add(queryString[VineConstants.KEY_TAG_SEARCH], navUri + "");
					}
					else if (queryString.AllKeys.Contains(VineConstants.KEY_PERSON_SEARCH))
					{
						searchPeopleTags.Add(queryString[VineConstants.KEY_PERSON_SEARCH], navUri + "");
					}
				}

				// Ids from all five kinds are pooled so that the cleanup keeps the directory of
				// every pinned tile.
				var parsedIDs = new List<string>();
				parsedIDs.AddRange(usersTags.Keys.ToList());
				parsedIDs.AddRange(channelsTags.Keys.ToList());
				parsedIDs.AddRange(tagsTags.Keys.ToList());
				parsedIDs.AddRange(searchTagsTags.Keys.ToList());
				parsedIDs.AddRange(searchPeopleTags.Keys.ToList());

				try
				{
					// Cleanup failures are swallowed so that storage errors cannot stop the tile
					// refresh.
					this.DeleteUnusedDirectories(parsedIDs);
				}
				catch (Exception)
				{

				}

				//perform search users
				foreach (var item in usersTags)
				{
					// Stops when headroom falls below 2,000,000 bytes or over 25,000 ms have
					// passed; for example, a limit of 11,000,000 with 9,500,000 used leaves
					// 1,500,000, so the loop breaks.
					if (DeviceStatus.ApplicationMemoryUsageLimit - DeviceStatus.ApplicationCurrentMemoryUsage < 2000000L || stopWatch.ElapsedMilliseconds > TIME_LIMIT_MILLISECONDS)
					{
						break;
					}

					// Both the timeline and the profile must succeed; a failure in either skips
					// only this user.
					var timelineResponse = await VineNetworkController.GetUserTimeline<TileTimelineData>(item.Key, VineConstants.PAGE_DEFAULT, VineConstants.SCHEDULER_SIZE, true);

					if (timelineResponse == null || timelineResponse.Data == null)
					{
						continue;
					}

					var profileResponse = await VineNetworkController.GetProfile<TileUserData>(item.Key, true);

					if (profileResponse == null || profileResponse.Data == null)
					{
						continue;
					}

					// The timeline's thumbnails become the tile's image set.
					var searchImageUrls = timelineResponse.Data.Records.Select(p => p.ThumbnailUrl).ToArray();

					var handle = new EventWaitHandle(false, EventResetMode.AutoReset);
					waitObjects.Add(handle);
					Tile.UpdateSecondaryTile(handle, item.Key, profileResponse.Data.AvatarUrl, searchImageUrls, profileResponse.Data.Username, item.Value);
					System.GC.Collect();
					System.GC.WaitForPendingFinalizers();
					System.GC.Collect();
				}

				// Dropping the reference lets the dictionary be collected before the channel loop
				// runs.
				usersTags = null;

				System.GC.Collect();
				System.GC.WaitForPendingFinalizers();
				System.GC.Collect();

				//perform search channels
				foreach (var item in channelsTags)
				{
					if (DeviceStatus.ApplicationMemoryUsageLimit - DeviceStatus.ApplicationCurrentMemoryUsage < 2000000L || stopWatch.ElapsedMilliseconds > TIME_LIMIT_MILLISECONDS)
					{
						break;
					}

					var timelineResponse = await VineNetworkController.GetChannelTimeline<TileTimelineData>(item.Key, true, VineConstants.PAGE_DEFAULT, true);

					if (timelineResponse == null || timelineResponse.Data == null)
					{
						continue;
					}

					// The channel list is fetched again for every channel tile and searched for
					// the record whose ChannelId string equals the tile's key.
					var channelListResponse = await VineNetworkController.GetChannelList(false);

					// A failed channel list, or one without this id, leaves this tile as it is.
					var channel = channelListResponse == null || channelListResponse.Data == null ? null : channelListResponse.Data.Records.FirstOrDefault((record) => { return record.ChannelId.ToString() == item.Key; });

					if (channel == null)
					{
						continue;
					}

					var searchImageUrls = timelineResponse.Data.Records.Select(p => p.ThumbnailUrl).ToArray();

					var handle = new EventWaitHandle(false, EventResetMode.AutoReset);
					waitObjects.Add(handle);
					// The channel id itself is passed as the tile's title.
					Tile.UpdateSecondaryTile(handle, item.Key, channel.ChannelUrl, searchImageUrls, item.Key, item.Value);
					System.GC.Collect();
					System.GC.WaitForPendingFinalizers();
					System.GC.Collect();
				}

				channelsTags = null;

				System.GC.Collect();
				System.GC.WaitForPendingFinalizers();
				System.GC.Collect();

				//TAGS
				foreach (var item in tagsTags)
				{
					if (DeviceStatus.ApplicationMemoryUsageLimit - DeviceStatus.ApplicationCurrentMemoryUsage < 2000000L || stopWatch.ElapsedMilliseconds > TIME_LIMIT_MILLISECONDS)
					{
						break;
					}

					// Tag tiles need no profile lookup and pass a fixed image constant instead of
					// an avatar.
					var timelineResponse = await VineNetworkController.GetTimelineForTag<TileTimelineData>(item.Key, VineConstants.PAGE_DEFAULT, true);

					if (timelineResponse != null && timelineResponse.Data != null)
					{
						var searchImageUrls = timelineResponse.Data.Records.Select(p => p.ThumbnailUrl).ToArray();

						var handle = new EventWaitHandle(false, EventResetMode.AutoReset);
						waitObjects.Add(handle);
						Tile.UpdateSecondaryTile(handle, item.Key, VineConstants.VINE_FLIP_CYCLE_TILE_MEDIUM, searchImageUrls, item.Key, item.Value);
						System.GC.Collect();
						System.GC.WaitForPendingFinalizers();
						System.GC.Collect();
					}
				}

				tagsTags = null;

				System.GC.Collect();
				System.GC.WaitForPendingFinalizers();
				System.GC.Collect();

				// WaitAll blocks until every update started above has signaled.
				if (waitObjects.Count != 0)
				{
					WaitHandle.WaitAll(waitObjects.ToArray());
					waitObjects.ForEach(handle => handle.Dispose());
				}

			}
			finally
			{
				// - Call this method when your background agent is complete.
				// - If the agent invocation was trigger by the background task
				//   notice any cached data will be availabe to your app.
				NotifyComplete();
			}
		}

		/// <summary>
		/// Removes tile directories older than 20 minutes whose names are not in tileData; for
		/// example, a directory created at 10:00 becomes eligible at 10:21, because 10:20 is then
		/// earlier than now.
		/// </summary>
		private void DeleteUnusedDirectories(List<string> tileData)
		{
			using (var isf = IsolatedStorageFile.GetUserStoreForApplication())
			{

				foreach (var tiledirectory in isf.GetDirectoryNames(VineConstants.TILE_ROOT_DIRECTORY))
				{
					// Plain concatenation, so TILE_ROOT_DIRECTORY must end with a path separator.
					var path = VineConstants.TILE_ROOT_DIRECTORY + tiledirectory;

					var creationTime = isf.GetCreationTime(path);

					// files older than 20 minutes
					if (creationTime.AddMinutes(20) < DateTimeOffset.Now)
					{
						// List.Contains compares the names exactly, so a directory is kept only if
						// it is named by the same string as a parsed id.
						if (!tileData.Contains(tiledirectory))
						{
							// It's not one of our tiles - delete
							IsoStorageHelper.DeleteDirectoryRecursive(isf, path);
						}
					}
				}
			}
		}
	}
}
