using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using UnityEngine;

//the critical blueprints of the defaultCriticals sheet: a header line naming a CriticalBlueprint field or property
//for each column (enums by name), plus "codename", the weapons.zrd definition of a weapon or ammo row;
//then one blueprint a line. Empty cells keep the default; lines starting with # are comments.
public class CriticalsReader
{
	private List<CriticalBlueprint> _blueprints = new List<CriticalBlueprint>();
	private Dictionary<CriticalBlueprint, string> _codenames = new Dictionary<CriticalBlueprint, string>();

	public CriticalsReader()
	{
	}

	public void Load(TextAsset sheet)
	{
		foreach (Dictionary<string, string> row in SheetRows(sheet, "Criticals"))
		{
			CriticalBlueprint bp = new CriticalBlueprint();
			foreach (KeyValuePair<string, string> cell in row)
			{
				if (cell.Key == "codename")
				{
					_codenames[bp] = cell.Value;
				}
				else
				{
					Set(bp, cell.Key, cell.Value);
				}
			}
			if (bp.id >= 0)
			{
				_blueprints.Add(bp);
			}
		}
	}

	//the lines of a sheet (a header line of column names, then one line a row; lines starting with # are comments)
	//as column -> cell, leaving out empty cells
	public static IEnumerable<Dictionary<string, string>> SheetRows(TextAsset sheet, string what)
	{
		if (sheet == null)
		{
			Debug.LogError(what + " sheet not found.");
			yield break;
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
			Dictionary<string, string> row = new Dictionary<string, string>();
			for (int i = 0; i < cells.Length && i < header.Length; i++)
			{
				if (cells[i].Trim().Length > 0)
				{
					row[header[i].Trim()] = cells[i].Trim();
				}
			}
			yield return row;
		}
	}

	//adds the blueprints; weapons get a definition made from their row, ammo the one of its weapon, until the vault
	//binds them to the weapons.zrd definitions of their codename
	public void AddToVault(Vault v)
	{
		Dictionary<string, ZBallistic> byCodename = new Dictionary<string, ZBallistic>();
		foreach (CriticalBlueprint bp in _blueprints)
		{
			string codename = null;
			_codenames.TryGetValue(bp, out codename);
			if (codename != null && bp.criticalType == CriticalBlueprint.CriticalType.Weapon)
			{
				bp.weaponDfn = ZBallistic.FromBlueprint(bp, codename);
				if (!byCodename.ContainsKey(codename))
				{
					byCodename.Add(codename, bp.weaponDfn);
				}
			}
			v.stockpile[bp.id] = bp;
		}
		foreach (CriticalBlueprint bp in _blueprints)
		{
			string codename = null;
			ZBallistic def = null;
			if (bp.criticalType == CriticalBlueprint.CriticalType.Ammo && _codenames.TryGetValue(bp, out codename) && byCodename.TryGetValue(codename, out def))
			{
				bp.weaponDfn = def;
			}
		}
		v.RecacheWeaponGraphics();
	}

	private static void Set(CriticalBlueprint bp, string member, string cell)
	{
		Type type = null;
		FieldInfo f = typeof(CriticalBlueprint).GetField(member);
		PropertyInfo p = null;
		if (f != null)
		{
			type = f.FieldType;
		}
		else
		{
			p = typeof(CriticalBlueprint).GetProperty(member);
			if (p == null || !p.CanWrite)
			{
				Debug.LogError("Criticals sheet: unknown column " + member);
				return;
			}
			type = p.PropertyType;
		}

		object value = cell;
		if (type.IsEnum)
		{
			value = Enum.Parse(type, cell, true);
		}
		else if (type == typeof(int))
		{
			value = int.Parse(cell, CultureInfo.InvariantCulture);
		}
		else if (type == typeof(float))
		{
			value = float.Parse(cell, CultureInfo.InvariantCulture);
		}

		if (f != null)
		{
			f.SetValue(bp, value);
		}
		else
		{
			p.SetValue(bp, value);
		}
	}
}
