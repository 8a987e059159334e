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
		if (sheet == null)
		{
			Debug.LogError("Engine sheet not found.");
			return;
		}
		string[] header = null;
		foreach (string raw in sheet.text.Split('\n'))
		{
			string line = raw.Trim();
			if (line.Length == 0 || line.StartsWith("#"))
			{
				continue;
			}
			string[] cells = line.Split(',');
			if (header == null)
			{
				header = cells;
				continue;
			}
			int rating = -1;
			Row row = new Row();
			for (int i = 0; i < cells.Length && i < header.Length; i++)
			{
				string column = header[i].Trim();
				float value;
				float.TryParse(cells[i].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out value);
				if (column == "Rating")
				{
					rating = Mathf.RoundToInt(value);
				}
				else
				{
					FieldInfo f = typeof(Row).GetField(column);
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
