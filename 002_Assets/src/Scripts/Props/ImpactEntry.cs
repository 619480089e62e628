/*
 * Holds one impact setting. clone copies the fields but shares the audio list and the scripts tree
 * with the original.
 */
using System.Collections.Generic;

public class ImpactEntry
{
	public float statLevel;
	public string audioId;
	public float lifeTime;
	public List<string> audio;
	public TreeItem scriptsTreeItem;

	public ImpactEntry() {
	}

	public ImpactEntry clone() {
		ImpactEntry ei = new ImpactEntry();
		ei.statLevel = statLevel;
		ei.audioId = audioId;
		ei.lifeTime = lifeTime;
		ei.audio = audio;
		ei.scriptsTreeItem = scriptsTreeItem;

		return ei;
	}
}
