/*
 * Groups the game's data sub-facades, which it reads from its own tree children and initialises in
 * a fixed order. It also formats durations as text. getTimeText uses localised unit labels that it
 * loads on first use. getDigitalTime produces a static minutes:seconds:centiseconds string.
 */
using UnityEngine;

public class DataFacade : TreeItem
{

	public DataServicesFacade	dataServicesFacade;
	public ItemProviderFacade	itemProviderFacade;
	public PersistantDataFacade	persistantDataFacade;
	public HeroItemFacade		heroItemFacade;
	public ResearchAndDevelopmentFacade	rndFacade;
	public AttackFacade			attackFacade;
	public PickupsFacade		pickupsFacade;
	public HeroPointsFacade		heroPointsFacade;
	public BossFacade			bossFacade;
	private TreeItem demoItem;
	
	public string seconds;
	public string minutes;
	public string hours;
	public string days;
	public string secondsAbv;
	public string minutesAbv;
	public string hoursAbv;
	public string daysAbv;
	
	/// <summary>
	/// Looks up the item again while it is missing, and reports false when no "isDemo" child
	/// exists.
	/// </summary>
	public bool isDemo 
	{
		get
		{
			if (demoItem == null)
			{
				demoItem = getItem("isDemo");
			}
			if (demoItem == null)
			{
				return false;
			}
			return demoItem.Value.Bool;
			
		}
	}
	
	public DataFacade ()
	{
	}

	
	
	/// <summary>
	/// Each child must exist under these keys and have the cast type, since the init calls that
	/// follow do no null checks; a child of the wrong type throws at the cast.
	/// </summary>
	public override void init()
	{
		dataServicesFacade = (DataServicesFacade)getItem("dataServicesFacade");
		itemProviderFacade = (ItemProviderFacade)getItem("itemProviderFacade");
		persistantDataFacade = (PersistantDataFacade)getItem("persistantDataFacade");
		heroItemFacade = (HeroItemFacade)getItem("heroItemFacade");
		rndFacade = (ResearchAndDevelopmentFacade)getItem("researchAndDevelopmentFacade");
		attackFacade = (AttackFacade)getItem("attackFacade");		
		pickupsFacade = (PickupsFacade)getItem("pickupsFacade");
		heroPointsFacade = (HeroPointsFacade)getItem("heroPointsFacade");
		bossFacade = (BossFacade)getItem("bossFacade");
		
		dataServicesFacade.init();
		itemProviderFacade.init();
		persistantDataFacade.init();
		heroItemFacade.init();
		rndFacade.init();
		attackFacade.init();	
		pickupsFacade.init();
		heroPointsFacade.init();
		bossFacade.init();
		
	}
	
	/// <summary>
	/// If the localisation group is missing, every field stays unset, and getTimeText then returns
	/// an empty string.
	/// </summary>
	private void setLocalisedText()
	{
		TreeItem localisationRD = FacadeManager.Instance.getItem("localisation.researchAndDevelopment.inProgressGrp");
		
		if (localisationRD == null)
		{
			return;
		}
		
		seconds = localisationRD.getItem("seconds").Value.String;
		minutes = localisationRD.getItem("minutes").Value.String;
		hours = localisationRD.getItem("hours").Value.String;
		days = localisationRD.getItem("days").Value.String;
		
		secondsAbv = localisationRD.getItem("secondsAbbreviation").Value.String;
		minutesAbv = localisationRD.getItem("minutesAbbreviation").Value.String;
		hoursAbv = localisationRD.getItem("hoursAbbreviation").Value.String;
		daysAbv = localisationRD.getItem("daysAbbreviation").Value.String;
	}
	
	/// <summary>
	/// The float overloads round to the nearest whole second. Omitted flags default to
	/// abbreviations only and zero units allowed.
	/// </summary>
	public string getTimeText(float secondsRemaining)
	{
		return getTimeText (Mathf.RoundToInt(secondsRemaining), true, true);
	}
	public string getTimeText(float secondsRemaining, bool onlyUseAbbreviation)
	{
		return getTimeText (Mathf.RoundToInt(secondsRemaining), onlyUseAbbreviation, true);
	}
	
	public string getTimeText(float secondsRemaining, bool onlyUseAbbreviation, bool doAllowZero)
	{
		return getTimeText (Mathf.RoundToInt(secondsRemaining), onlyUseAbbreviation, doAllowZero);
	}
	
	public string getTimeText(int secondsRemaining)
	{
		return getTimeText (secondsRemaining, true, true);
	}
		
	public string getTimeText (int secondsRemaining, bool onlyUseAbbreviation)
	{
		return getTimeText (secondsRemaining, onlyUseAbbreviation, true);
	}
	
	/// <summary>
	/// Integer division splits the total into units. For example, 90061 s gives 1501 minutes, 25
	/// hours and 1 day, with remainders of 1 second, 1 minute and 1 hour, so the abbreviated form
	/// is days, hours, minutes and seconds, each 1. An empty result means the labels could not be
	/// loaded.
	/// </summary>
	public string getTimeText (int secondsRemaining, bool onlyUseAbbreviation, bool doAllowZero)
	{
		if (seconds == null || seconds.Length == 0)
		{
			setLocalisedText();
			if (seconds == null || seconds.Length == 0)
			{
				return string.Empty;
			}
		}
		
		string retVal = string.Empty;
		
		int totalMinutes = Mathf.FloorToInt (secondsRemaining / 60);
		
		int totalHours = Mathf.FloorToInt (totalMinutes / 60);
		
		int totalDays = Mathf.FloorToInt (totalHours / 24);
		
		secondsRemaining = secondsRemaining % 60;
		totalMinutes = totalMinutes % 60;
		totalHours = totalHours % 24;
			
		// The full word is used only when exactly one unit is non-zero, so 7200 s becomes "2 "
		// plus the hours label. Mixed values fall through to the abbreviated form.
		if (!onlyUseAbbreviation)
		{
			if (totalDays > 0 && totalHours + totalMinutes + secondsRemaining == 0)
			{
				return totalDays + " " + days;//"days";
			}
			
			if (totalHours > 0 && totalDays + totalMinutes + secondsRemaining == 0)
			{
				return totalHours + " " + hours;//"hours"; 
			}
			
			if (totalMinutes > 0 && totalDays + totalHours + secondsRemaining == 0)
			{
				return totalMinutes + " " + minutes;//"minutes";
			}
			
			if (secondsRemaining > 0 && totalDays + totalHours + totalMinutes == 0)
			{
				return secondsRemaining + " " + seconds;//"seconds"; 
			}
		}
		
		//if there is a single day or greater
		if (totalDays > 0)
		{
			retVal += totalDays + daysAbv + " ";
		}
		
		//if there is a single hour or greater, or if there are less than a single 
		//  hour, but there is a day worth of time greater than zero
		if (totalHours > 0 || (doAllowZero && totalDays > 0))
		{
			retVal += totalHours + hoursAbv + " ";
		}
		
		//if there is a single minute or greater, or if there are less than a single
		//  minute, but there is an hour or a day worth of time greater than zero
		if (totalMinutes > 0 || (doAllowZero && (totalHours > 0 || totalDays > 0)))
		{
			retVal += totalMinutes + minutesAbv + " ";	
		}
		
		//if there is a single second or greater, or if there is no remaining time measured, or if zero values are allowed
		if (secondsRemaining > 0 || (totalDays == 0 && totalHours == 0 && totalMinutes == 0) || doAllowZero)
		{
			retVal += secondsRemaining + secondsAbv;//"sec";
		}
		
		return retVal;
		
	}
	
	/// <summary>
	/// Each part is floored and padded to at least two digits, so 125.678 s gives "02:05:67".
	/// Minutes are not wrapped into hours, so 6000 s gives "100:00:00".
	/// </summary>
	public static string getDigitalTime(float seconds)
	{
		string centiseconds = Mathf.FloorToInt((seconds%1)*100) + "";
		if (centiseconds.Length == 1)
		{
			centiseconds = "0" + centiseconds;
		}
		
		string roundedSeconds = Mathf.FloorToInt(seconds%60) + "";
		if (roundedSeconds.Length == 1)
		{
			roundedSeconds = "0" + roundedSeconds;
		}
		
		string minutes = Mathf.FloorToInt(seconds/60) + "";
		if (minutes.Length == 1)
		{
			minutes = "0" + minutes;
		}
		
		return minutes + ":" + roundedSeconds + ":" + centiseconds;
	}

	
}
