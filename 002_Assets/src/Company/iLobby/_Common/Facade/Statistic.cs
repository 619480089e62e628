/*
 * Wraps one statistic tree item and exposes its id and value plus optional child flags. Missing
 * isHidden or isTransient children read as false, and a missing localRule child reads as rule 'R'.
 */
using UnityEngine;
using ZALVITIA;

// Class to handle a single statistic
public class Statistic {
	private TreeItem statisticItem;
	private TreeItem localisationItem;
	private TreeItem hiddenItem;
	private TreeItem transientItem;
	
	public string StatKey{
		get{
			return statisticItem.getId();
		}
	}
	public Value Value{
		get{
			return statisticItem.Value;
		}
	}
	public char LocalRule{
		get{
			// Only the first character of the localRule string is used; for example, a string
			// starting with 'T' selects time formatting in getLocalisedValue.
			return localisationItem == null ?  'R' : localisationItem.Value.String[0];
		}
	}
	public bool IsHidden{
		get{
			return hiddenItem == null ? false : hiddenItem.Value.Bool; 
		}
	}

	public bool IsTransient{
		get{
			return transientItem == null ? false : transientItem.Value.Bool; 
		}
	}

	public Statistic init(TreeItem statisticItem){
		this.statisticItem = statisticItem;
		this.localisationItem = statisticItem.getItem ("localRule");
		this.hiddenItem = statisticItem.getItem ("isHidden");
		this.transientItem = statisticItem.getItem ("isTransient");
		// Returns itself so a statistic can be created and stored in a single expression.
		return this;
	}
}
