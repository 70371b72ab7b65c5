/*
 * Holds one save's game data inside GameWrapper, together with its bookkeeping: save count, last
 * update time, version and past promotions. A separate MetaData record carries a hash, an error
 * and a time difference. The top-level properties only forward to Wrapper, so assigning a new
 * Wrapper changes what all of them read and write.
 */
using System;
using System.Collections.Generic;
namespace Melnovia
{
	public class MetaData
	{
		public string Hash;
		public string Error;
		public double RealTimediff;
	}

	// Basica data for savedata
	public class CoreData<GameDataType> : SerializedSaveType where GameDataType : new()
	{
		public GameWrapper Wrapper = new GameWrapper();
		public MetaData Meta = new MetaData();

		public class GameWrapper : SerializedSaveType
		{
			/// <summary>
			/// The new() constraint on GameDataType lets Game start as an empty instance rather
			/// than null.
			/// </summary>
			public GameDataType Game = new GameDataType();
			private Dictionary<string, double> pastPromotions = new Dictionary<string, double>();
			public long SaveCount { get; set; }
			public double LastUpdateTime { get; set; }
			public string Version { get; set; }
			public Dictionary<string, double> PastPromotions
			{
				get { return pastPromotions; }
				set { pastPromotions = value; }
			}
		}

		#region GameWrapper Shortcuts
		public long SaveCount
		{
			get { return Wrapper.SaveCount; }
			set { Wrapper.SaveCount = value; }
		}

		public double LastUpdateTime
		{
			get { return Wrapper.LastUpdateTime; }
			set { Wrapper.LastUpdateTime = value; }
		}

		public string Version
		{
			get { return Wrapper.Version; }
			set { Wrapper.Version = value; }
		}

		public Dictionary<string, double> PastPromotions
		{
			get { return Wrapper.PastPromotions; }
			set { Wrapper.PastPromotions = value; }
		}
		#endregion
	}
}
