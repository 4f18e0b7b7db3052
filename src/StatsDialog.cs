/*
 * Shows the player's stats from the shared Stats instance as progress bars and rounded text,
 * refreshing them each time the dialog is enabled. Start builds two looping key animators for the
 * first and third entries of pulseimages. FixedUpdate drives those animators and a scale pulse on
 * the second entry, so the array needs at least three elements.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class StatsDialog : DataShowerDescr
{
	// Gears
	public Transform[] pulseimages;
	KeyAnimer gearAnim;
	KeyAnimer statAnim;

	public ProgressBar antistress;
	public ProgressBar strength;
	public ProgressBar thirst;
	public ProgressBar hunger;
	public ProgressBar smile;
	public ProgressBar urina;

	public Text weight;
	public Text kilometres;
	public Text drinked;
	public Text eated;

	public override void OnClose()
	{
	}

	void Start()
	{
		thirst.cellWidth = 3;
		hunger.cellWidth = 3;
		smile.cellWidth = 3;
		urina.cellWidth = 3;

		gearAnim = new KeyAnimer();
		// The gear keys run from time 0 to 1.3: a full turn to -360 by 0.6, an overshoot to -400,
		// then back to -360 as the scale offset returns to zero.
		gearAnim.Register(pulseimages[0], new KeyAnimer.AnimationKey[]
		{
			new KeyAnimer.AnimationKey(Vector3.zero, Vector3.zero, Vector3.zero, 0.0f, KeyAnimer.Linear),
			new KeyAnimer.AnimationKey(Vector3.zero, new Vector3(-0.1f,-0.1f,0), new Vector3(0,0,-360), 0.6f, KeyAnimer.Hill),
			new KeyAnimer.AnimationKey(Vector3.zero, new Vector3(-0.1f,-0.1f,0), new Vector3(0,0,-400), 0.8f),
			new KeyAnimer.AnimationKey(Vector3.zero, new Vector3(-0.1f,-0.1f,0), new Vector3(0,0,-400), 1f, KeyAnimer.Ease),
			new KeyAnimer.AnimationKey(Vector3.zero, new Vector3(0,0,0), new Vector3(0,0,-360), 1.15f),
			new KeyAnimer.AnimationKey(Vector3.zero, new Vector3(0,0,0), new Vector3(0,0,-360), 1.3f),
		}, true);

		statAnim = new KeyAnimer();
		// Rocks the image between -15 and 15 degrees on Z and dips the scale by 0.1 at each zero
		// crossing; the last key equals the first, so the loop has no jump.
		statAnim.Register(pulseimages[2], new KeyAnimer.AnimationKey[]
		{
			new KeyAnimer.AnimationKey(Vector3.zero, Vector3.zero, new Vector3(0,0,-15), 0.0f, KeyAnimer.Linear),
			new KeyAnimer.AnimationKey(Vector3.zero, new Vector3(-0.1f,-0.1f,-0.1f), new Vector3(0,0,0), 0.2f, KeyAnimer.Linear),
			new KeyAnimer.AnimationKey(Vector3.zero, Vector3.zero, new Vector3(0,0,15), 0.4f, KeyAnimer.Linear),
			new KeyAnimer.AnimationKey(Vector3.zero, new Vector3(-0.1f,-0.1f,-0.1f), new Vector3(0,0,0), 0.6f, KeyAnimer.Linear),
			new KeyAnimer.AnimationKey(Vector3.zero, Vector3.zero, new Vector3(0,0,-15), 0.8f, KeyAnimer.Linear),
		}, true);
	}
	void Pulse()
	{
		gearAnim.Animate(Time.time * 0.7f);
		statAnim.Animate(Time.time * 0.5f);
		// (sin + 1) / 2 stays in 0..1, so the scale swings between 1 and 1.2; at sin = 1 it is 1 +
		// 0.2 = 1.2, with a period of 2π/3.5, about 1.8 seconds.
		pulseimages[1].localScale = Vector3.one + Vector3.one * (Mathf.Sin(Time.time * 3.5f) + 1) / 2 * 0.2f;
	}

	void FixedUpdate()
	{
		Pulse();
	}

	void LoadData()
	{
		Stats playerStats = Sing<Stats>.get;
		antistress.progress = playerStats.antistress;
		strength.progress = playerStats.GetStrength();
		thirst.progress = playerStats.thirst;
		hunger.progress = playerStats.hungry;
		smile.progress = playerStats.smile;
		urina.progress = playerStats.toilet;

		// Amounts are rounded to one decimal, so 12.36 shows as 12.4, and are placed between two
		// localized sentences.
		eated.text = Language.ReadSentence(118) + ":\n" + System.Math.Round(playerStats.eated, 1) + " " + Language.ReadSentence(119);
		drinked.text = Language.ReadSentence(120) + ":\n" + System.Math.Round(playerStats.drinked, 1) + " " + Language.ReadSentence(121);
		kilometres.text = System.Math.Round(playerStats.kilometres, 1) + " " + Language.ReadSentence(122);
		weight.text = Language.ReadSentence(123) + ":\n" + System.Math.Round(playerStats.GetWeight(), 1) + " " + Language.ReadSentence(119);

		// The casts truncate, so 29.9 kilometres is reported as 29; both distance stats receive
		// the same value.
		GlobalLoader.SetStat("30km", (int)playerStats.kilometres);
		GlobalLoader.SetStat("60km", (int)playerStats.kilometres);
		GlobalLoader.SetStat("300water", (int)playerStats.drinked);
	}

	void OnEnable()
	{
		LoadData();
	}
}
