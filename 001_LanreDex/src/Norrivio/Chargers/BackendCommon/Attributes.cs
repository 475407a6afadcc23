using System;

namespace Norrivio.Chargers.BackendCommon
{
	/// <summary>
	/// Указывает на то, что объект данного класса привязан к таблице модели данных
	/// </summary>
	public class TableAttr : Attribute
	{
		public string Name { get; set; }
	}

	/// <summary>
	/// Указывает на то, что элемент объекта привязан к колонке таблицы модели данных
	/// </summary>
	public class ColumnAttr : Attribute
	{
		/// <summary>
		/// Unset options are false and MaxLength is 0. Only IsUpdatable starts as true, so a column
		/// must opt out of updates explicitly.
		/// </summary>
		public string Name { get; set; }
		public string ParamName { get; set; }
		public int MaxLength { get; set; }
		public bool IsId { get; set; }
		public bool IsUpdateKey { get; set; }
		public bool IsUpdatable { get; set; } = true;
		public bool IsAuditable { get; set; }
		public bool IsTranslatable { get; set; }
		public bool CanIgnoreOnPurge { get; set; }
	}
}
