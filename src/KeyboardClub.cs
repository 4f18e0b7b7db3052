using System;
using System.Linq;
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
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Club.Saves;
using Save = Club.Saves.Save;

/// <summary>
/// Marker type so a table can tell a keyboard apart from other computer items.
/// </summary>
public class KeyboardClub : ComputerItem {
}

/// <summary>
/// Opt-in serialization: only fields marked JsonProperty, here placedSave, are saved.
/// </summary>
[JsonObject(MemberSerialization.OptIn)]
public abstract class ComputerItem : ClubEquipment, ISaveable {
	protected Save.Saver m_saver;
	public Save.Saver saver => m_saver;
	[JsonProperty]
	bool placedSave = false;
	protected ComputerTable mytable;
	/// <summary>
	/// "What happens when this object is put down on or off a table"
	/// </summary>
	public void SetTable(ComputerTable table) {
		// Leaves the old table first, even if the new one then refuses the item; mytable then
		// still points at the old table.
		if(mytable != null) mytable.RemoveItem(this);
		if(table.SetItem(this)) {
			mytable = table;
			OnSetTable();
		}
	}
	private void Awake() {
		m_saver = new Save.Saver(this);
		m_saver.OnLoaded += OnLoaded;
		m_saver.OnSave += OnSave;
	}
	private void OnSave() {
		// Records placement state just before saving.
		placedSave = placed;
	}
	private void OnLoaded() {
		// Placing is deferred so other loaded objects, such as tables, can finish setting up
		// first.
		Utils.LateStart(4,()=>{
			if(placedSave) {
				Place();
			}
		});
	}
	public virtual void OnTableChanged(ComputerTable table) {}
	/// <summary>
	/// "What happens when you add this item to a table"
	/// </summary>
	protected virtual void OnSetTable() {}
	/// <summary>
	/// "What happens when you remove this item from a table"
	/// </summary>
	protected virtual void OnClearTable() {}
	/// <summary>
	/// "Clears the assigned table to this object"
	/// </summary>
	public void ClearTable() {
		if(mytable == null) return;
		mytable.RemoveItem(this);
		mytable = null;
		OnClearTable();
	}
}
