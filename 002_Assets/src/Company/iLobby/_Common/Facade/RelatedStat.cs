/*
 * Evaluates one arithmetic expression of statistic names, such as "kills+assists", over their
 * current float values. It starts from 0 and applies each operator strictly left to right.
 */
using System.Collections.Generic;
using UnityEngine;
// Class to handle complex achievements
public class RelatedStat{
	public List<Statistic> relatedStats;
	private List<char> actions;
	
	public RelatedStat(string statNames, Dictionary<string,Statistic> stats){
		string [] split = statNames.Split(new char[]{'+', '-', '*', '/'});
		relatedStats = new List<Statistic>();
		actions = new List<char>();
		actions.Add('+');
		int pos = 0;
		foreach (string stat in split) {
			if(stats.ContainsKey(stat)){
				if(pos != 0){
					// pos counts the characters consumed, so the operator sits just after the
					// previous name. For "a+b*c" the operators become +, +, * and getValue yields
					// (a+b)*c.
					actions.Add(statNames[pos]);			
					pos++;
				}
				
				relatedStats.Add(stats[stat]);
				pos += stat.Length;
			}
		}
	}

	public float getValue(){
		float num = 0;
		for(int i =0; i < relatedStats.Count; i++){
			switch(actions[i]){
			case '+':
				num += relatedStats[i].Value.Float;
				break;
			case '-':
				num -= relatedStats[i].Value.Float;
				break;
			case '*':
				num *= relatedStats[i].Value.Float;
				break;
			case '/':
				num /= relatedStats[i].Value.Float;
				break;
			}
		}
		return num;
	}
}
