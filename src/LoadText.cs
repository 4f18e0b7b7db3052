/*
 * On every enable, splits text at '%', turns integer pieces into localized sentences, keeps other
 * pieces as they are, and joins them.
 */
using UnityEngine;
using UnityEngine.UI;

public class LoadText : MonoBehaviour
{
	Text tx;
	public string text;
	void Awake()
	{
		tx = GetComponent<Text>();
	}
	public void OnEnable()
	{
		string restex = "";
		string[] array = this.text.Split('%');
		array.Modify((x) =>
		{
			if (x != null && x != "")
			{
				int code = 0;
				if (int.TryParse(x, out code))
				{
					restex += Language.ReadSentence(code, true);
				}
				else
				{
					restex += x;
				}
			}
		});
		tx.text = restex;
	}
}
