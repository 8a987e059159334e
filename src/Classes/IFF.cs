/*
 * Teams register themselves in a static table keyed by id when constructed, and each team keeps
 * its own lists of allies and enemies. SetBelligerance moves another team between these lists, one
 * way or in both directions, and IsEnemy and IsAllied check list membership by reference.
 */
using Mech3DotNet;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

public class IFF {

	public string title;
	public string demonym;
	public int id;
	public enum Belligerance {
		Neutral,
		Allied,
		Enemy
	}

	public enum TeamType { InnerSphere, Clan, Mercenary, Pirate }
	public TeamType teamType;
	LinkedList<IFF> _friends;
	LinkedList<IFF> _foes;
	public IFF(string teamName, string houseDemonym, TeamType tType) {
		title = teamName;
		teamType = tType;
		// The id is the table count before insertion, so ids run 0, 1, 2 in construction order.
		id = teams.Count;
		teams.Add(teams.Count, this);
		demonym = houseDemonym;

	}

	LinkedList<IFF> friends {
		get {
			if(_friends == null) {
				_friends = new LinkedList<IFF>();
			}
			return _friends;
		}
	}

	LinkedList<IFF> foes {
		get {
			if(_foes == null) {
				_foes = new LinkedList<IFF>();
			}
			return _foes;
		}
	}

	/// <summary>
	/// A team is never in both lists. Allied and Enemy add the team once and remove it from the
	/// other list, and Neutral removes it from both. A mutual call updates the other side with
	/// mutual false, so the recursion stops after one step.
	/// </summary>
	public void SetBelligerance(IFF other, Belligerance belligerance, bool mutual=false) {
		if(other == null)
			return;

		switch(belligerance) {
			case Belligerance.Allied:
			if(!friends.Contains(other))
				friends.AddLast(other);
			foes.Remove(other);
			break;
			case Belligerance.Enemy:
				if(!foes.Contains(other))
					foes.AddLast(other);
				friends.Remove(other);
				break;
			case Belligerance.Neutral:
				foes.Remove(other);
				friends.Remove(other);
				break;
		}

		if(mutual) {
			other.SetBelligerance(this, belligerance, false);
		}

	}

	public bool IsEnemy(IFF other) {
		if(other != null) {
			foreach(IFF f in foes) {

				if(other == f)
					return true;
			}

			return false;
		}

		return false;
	}

	public bool IsAllied(IFF other) {
		if(other != null) {
			foreach(IFF f in friends) {

				if(other == f)
					return true;
			}

			return false;
		}

		return false;
	}

	public static Dictionary<int, IFF> teams {
		get {
			if(_teams == null) {
				_teams = new Dictionary<int, IFF>();
			}
			return _teams;
		}
	}

	static Dictionary<int, IFF> _teams;
}
