namespace Norrivio.Chargers.BackendCommon
{
	/// <summary>
	/// A car brand of the car list with its models and their battery capacities.
	/// </summary>
	public class CarBaseInfo
	{
		public string Name { get; set; }
		public string PictureUrl { get; set; }
		public Model[] Models { get; set; }

		public class Model
		{
			public string Name { get; set; }
			public double[] Capacity { get; set; }
		}

		public class CarBrand
		{
			public string Brand { get; set; }
			public Model[] Models { get; set; }
		}
	}
}
