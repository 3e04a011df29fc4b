/*
 * Downloads a JSON update index, picks one entry by its version with MaxElement, and compares that
 * version with the entry assembly's version to tell whether an update exists. UpdateIndex and
 * UpdateInfo give the shape DataContractJsonSerializer reads. Each check creates a
 * CancellationTokenSource under a lock and disposes it afterwards. This way Dispose, which cancels
 * the current source, can end a check that is blocked in the download.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using Lanlefen.Extensions;
using log4net;

namespace Lanlefen.Updates
{
	/// <summary>
	/// Models a software update index.
	/// </summary>
	[System.Runtime.Serialization.DataContract]
	public class UpdateIndex
	{
		/// <summary>
		/// Available updates.
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		public IList<UpdateInfo> Updates { get; set; }
	}

	/// <summary>
	/// Models a software update.
	/// </summary>
	[System.Runtime.Serialization.DataContract]
	public class UpdateInfo
	{
		/// <summary>
		/// Update version.
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		public Version UpdateVersion { get; set; }

		/// <summary>
		/// Update location.
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		public Uri UpdateLocationUri { get; set; }
	}

	/// <summary>
	/// Checks for software updates on a server.
	/// </summary>
	public class UpdateChecker : IDisposable
	{
		private static ILog Logger => LogManager.GetLogger("UpdateChecker");

		/// <summary>
		/// A null location is allowed, and makes every check return false.
		/// </summary>
		public UpdateChecker(Uri indexLocation)
		{
			this.indexLocation = indexLocation;
		}

		public bool IsUpdateAvailable(out UpdateInfo update)
		{
			update = null;
			if (indexLocation == null)
			{
				return false;
			}

			UpdateIndex updateIndex;
			// The download gets no credentials, so the index must be readable anonymously.
			var cancellationToken = CreateCancellationTokenSource();
			try
			{
				updateIndex = NetUtils.GetObjectFromRemoteJson<UpdateIndex>(indexLocation, null, cancellationToken);
			}
			finally
			{
				// The source is released even when the download throws. The exception still
				// propagates to the caller.
				DisposeCancellationTokenSource();
			}

			if (updateIndex != null && updateIndex.Updates != null)
			{
				var appVersion = GetExecutingAppVersion();

				Version updateVersion;
				update = updateIndex.Updates.MaxElement(info => info.UpdateVersion, out updateVersion);

				if (appVersion < updateVersion)
				{
					Logger.Info($"An software update is available. New version: {updateVersion}");
					return true;
				}
			}

			return false;
		}

		public static bool IsValidUpdateLocation(Uri updateLocation)
		{
			return updateLocation != null && NetUtils.IsHttp(updateLocation);
		}

		/// <summary>
		/// Dispose the checker.
		/// </summary>
		public void Dispose()
		{
			DisposeCancellationTokenSource(true);
		}

		private CancellationToken CreateCancellationTokenSource()
		{
			// If a source already exists, the default token is returned, and it can never be
			// cancelled.
			var cancellationToken = new CancellationToken();
			lock (lockCancellationTokenSource)
			{
				if (cancellationTokenSource == null)
				{
					cancellationTokenSource = new CancellationTokenSource();
					cancellationToken = cancellationTokenSource.Token;
				}
			}
			return cancellationToken;
		}

		/// <summary>
		/// Cancel is passed only by Dispose, so any registered download callbacks fire before the
		/// source is disposed.
		/// </summary>
		private void DisposeCancellationTokenSource(bool cancel = false)
		{
			lock (lockCancellationTokenSource)
			{
				if (cancellationTokenSource != null)
				{
					if (cancel)
					{
						cancellationTokenSource.Cancel();
					}

					cancellationTokenSource.Dispose();
					cancellationTokenSource = null;
				}
			}
		}

		private static Version GetExecutingAppVersion() => Assembly.GetEntryAssembly().GetName().Version;

		private CancellationTokenSource cancellationTokenSource;
		private readonly object lockCancellationTokenSource = new object();
		private Uri indexLocation;
	}
}
