using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using UnityEngine;

//engine and gyro weights in tons by engine rating, from the EngineWeightGyro sheet (a header line of column names,
//"Rating" and the Row fields, then one line a rating)
public class EnginesReader
{
	public class Row
	{
		public float Gyro;
		public float CompactGyro;
		public float XLGyro;
		public float HDGyro;
		public float Std;
		public float XL;
		public float Cell;
		public float Light;
		public float Compact;
		public float ICE;
		public float Fission;
		public float XXL;
	}

	private Dictionary<int, Row> _rows = new Dictionary<int, Row>();

	public EnginesReader()
	{
	}

	public void Load(TextAsset sheet)
	{
		foreach (Dictionary<string, string> cells in CriticalsReader.SheetRows(sheet, "Engine"))
		{
			int rating = -1;
			Row row = new Row();
			foreach (KeyValuePair<string, string> cell in cells)
			{
				float value;
				float.TryParse(cell.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out value);
				if (cell.Key == "Rating")
				{
					rating = Mathf.RoundToInt(value);
				}
				else
				{
					FieldInfo f = typeof(Row).GetField(cell.Key);
					if (f != null)
					{
						f.SetValue(row, value);
					}
				}
			}
			if (rating >= 0)
			{
				_rows[rating] = row;
			}
		}
	}

	public Row Find_Rate(int rating)
	{
		Row row = null;
		_rows.TryGetValue(rating, out row);
		return row;
	}
}
