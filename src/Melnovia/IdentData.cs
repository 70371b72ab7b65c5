namespace Melnovia
{
	// Identification data of the user and the game installation
	public class IdentData
	{
		/// <summary>
		/// All fields are public so they are written to and read from JSON as they stand.
		/// </summary>
		public string PushToken;
		public string AuthToken;
		public string UserId;
		public string IdentId;
		public string GameId;
		public string UserBucket;
		public string Platform;
		public string TransactionVersion;
		/// <summary>
		/// CreationTime is a long, not a double like the other time fields here.
		/// </summary>
		public long CreationTime;
	}
}
