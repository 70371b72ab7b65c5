namespace IdleRocket
{
	/// <summary>
	/// One resource of a structure (fuel and the like). A value type: change a copy and write it back.
	/// </summary>
	public struct StructureResource
	{
		public double Current;
		public double Total;
		public double Usage;
		/// <summary>
		/// Share left when the flight turned back.
		/// </summary>
		public double CappedPercent;

		public double Percent
		{
			get
			{
				return Current / Total;
			}
		}

		public StructureResource(double current, double total, double usage, double cappedPercent)
		{
			Current = current;
			Total = total;
			Usage = usage;
			CappedPercent = cappedPercent;
		}

		public StructureResource(StructureResource other) : this(other.Current, other.Total, other.Usage, other.CappedPercent)
		{
		}
	}
}
