/*
 * Lets the player use a monitor through raycast interaction. On start it finds the parent
 * MonitorClub and attaches a highlighter. Each raycast either locks the highlight or, once the
 * monitor is ready, enters the PC.
 */
using System;
using UnityEngine;
using Delegate = System.Delegate;
using Random = UnityEngine.Random;
using Action = System.Action;
using Task = System.Threading.Tasks.Task;
using Text = UnityEngine.UI.Text;
using Path = System.IO.Path;
using File = System.IO.File;
using Buffer = System.Buffer;
using IntPtr = System.IntPtr;
using StringBuilder = System.Text.StringBuilder;
using Convert = System.Convert;
using BitConverter = System.BitConverter;
using Debug = UnityEngine.Debug;

public class MonitorEnter : Raycast {
	const float distance = 1.6f;
	ItemHighlight highlighter;
	MonitorClub monitor;
	GlobalLoader loader;
	private void Start() {
		monitor = GetComponentInParent<MonitorClub>();
		highlighter = gameObject.AddComponent<ItemHighlight>();
		highlighter.SetData(distance, new ItemDescriptor.Code[]{new ItemDescriptor.Code(){code=184,word="Interact"}}, CursorType.Computer, manualtags);
		loader = Sing<GlobalLoader>.get;
	}
	public override void StartRaycast(float dist) {
		highlighter.Lock(!monitor.canEnter || monitor.busy);
	}
	public override void OnRaycast(float dist) {
		// Ignores hits beyond 1.6 units, and monitors that cannot be entered or are in use,
		// mirroring the lock set in StartRaycast.
		if(dist > distance || !monitor.canEnter || monitor.busy) return;
		// The first interaction only shows a reminder and sets the loader flag, so entering the PC
		// takes a second interaction.
		if(!loader.steamHelp) {
			Sing<Player>.get.OpenDialog<ReminderDialog>(this,this)?.Open(Language.ReadSentence(7207,true),3);
			loader.steamHelp = true;
		} else monitor.EnterPC();
	}
}
