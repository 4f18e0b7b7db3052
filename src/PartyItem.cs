using UnityEngine;
using UnityEngine.AI;
using System.Collections.Generic;
using UnityEngine.UI;
using System.Linq;
using System;
using System.Runtime.CompilerServices;

public class PartyItem : MonoBehaviour
{
	private static Dictionary<int, Appraiser> apps;
	private TechnicItem techn;

	/// <summary>
	/// ID = item code, descr = string encoded appraiser data, look at appraiser data documentation
	/// </summary>
	static PartyItem ()
	{
		apps = new Dictionary<int, Appraiser> ();
		// Dictionary key is the item code of the appraised root; each parenthesised group is one
		// part profile.
		apps.Add (15, Appraiser.Create (15,
			"(15|100_2|0,10,40,101_2,2,2,2_100,100,100,30)" +
			"(16|0_2|0,20,50,101_2,2,2,2_100,300,150,30)" +
			"(17|0_2|0,20,50,101_2,2,2,2_100,300,150,30)"));
	}

	void Awake ()
	{
		techn = GetComponent<TechnicItem> ();
	}

	struct AppraiseResult
	{
		public float rating;
		public int[] warningTextCodes;
		public AppraiseResult(float w, int[] t)
		{
			rating = w;
			warningTextCodes = t;
		}
	}

	class Appraiser
	{
		/// <summary>
		/// This is data structure for <see cref="PartyItem"/> item and <seealso cref="PartyItem.Appraiser"/> class. Disables bunch of calculations when feasible.
		/// </summary>
		struct ItemData
		{
			/// <summary>
			/// ID of <see cref="TechnicItem"/> to appraise.
			/// </summary>
			public int code;
			/// <summary>
			/// Absolute rating multiplier apllied to whole item when item of this <see cref="code"/> is absent.
			/// </summary>
			public float abs_rat_mul;
			/// <summary>
			/// Additionally thrown out warning dialog if item is absent.
			/// </summary>
			public int warncode1;
			/// <summary>
			/// Describes sort of "profile" of appraising technicitem) i.e: 
			/// profile #1: 
			/// Amount of THIS item #(parent) is damaged critically or will be broken
			/// soon, so adjust weighted rating (actually its just "Weathered" measure) with this item rating with coefficient of
			/// ratcf[0]. 
			/// After that throw out warning dialog warncodes2[0].
			/// </summary>
			public float[] workthresh;
			/// <summary>
			/// Corresponding warning dialogs thrown out thirsthold <see cref="codes"/>.
			/// </summary>
			public int[] warncodes2;
			/// <summary>
			/// Coefficients of adjusting overall weighted rating (look at <see cref="PartyItem"/>.rating && .weathered) with
			/// item of <see cref="code"/>.
			/// </summary>
			public float[] ratcf;

			//*1)code
			//*2)abs_rat_mul
			//*3)warncode1
			//*4)workthresh
			//*5)warncodes2
			//*6)ratcf
			public ItemData(int code, float abs_rat_mul, int warningcode1, float[] workthresh, int[] warningcodes2, float[] ratcoeff)
			{
				this.code = code;
				this.abs_rat_mul = abs_rat_mul;
				this.warncode1 = warningcode1;
				this.workthresh = workthresh;
				this.warncodes2 = warningcodes2;
				this.ratcf = ratcoeff;
			}
 		}
		private int id;
		List <ItemData> datas = new List<ItemData>();
		public static Appraiser Create(int id, string descr) 
		{
			Appraiser a = new Appraiser(id);
			int cntr = 0;
			while (cntr < descr.Length)
			{
				if (peek(ref descr, ref cntr) == '(')
				{
					cntr++;
					ItemData d = new ItemData();
					//(15|100_2|0,10,40,101_2,2,2,2_100,100,100,30) parse 15
					d.code = parseNum(descr, ref cntr);
					if (peek(ref descr, ref cntr) == '|') //if exist parse absent_rating_multiply and warntext1 code
					{
						cntr++;
						// Percent values are stored as fractions, so 100 becomes 1.0 and 30
						// becomes 0.3.
						d.abs_rat_mul = parseNum(descr, ref cntr)/100f;
						if (peek(ref descr, ref cntr) == '_')
						{
							cntr++;
							d.warncode1 = parseNum(descr, ref cntr);
						}
					}
					if (peek(ref descr, ref cntr) == '|')
					{
						cntr++;
						List<float> wt = new List<float>();
						List<int> wt2 = new List<int>();
						List<float> ra = new List<float>();

						wt.Add(parseNum(descr, ref cntr)/100f);
						while (peek(ref descr, ref cntr) == ',')
						{
							cntr++;
							wt.Add(parseNum(descr, ref cntr)/100f);
						}
						// Skips the '_' that separates the thresholds from the warning codes.
						cntr++;
						
						wt2.Add(parseNum(descr, ref cntr));
						while (peek(ref descr, ref cntr) == ',')
						{
							cntr++;
							wt2.Add(parseNum(descr, ref cntr));
						}
						cntr++;
						
						ra.Add(parseNum(descr, ref cntr)/100f);
						while (peek(ref descr, ref cntr) == ',')
						{
							cntr++;
							ra.Add(parseNum(descr, ref cntr)/100f);
						}

						d.workthresh = wt.ToArray();
						d.warncodes2 = wt2.ToArray();
						d.ratcf = ra.ToArray();
					}
					a.RegisterValue(d);
				}
				// Skips the closing ')' or any character outside a profile.
				cntr++;
			}
			return a;
		}
		private void RegisterValue(ItemData dat)
		{
			datas.Add(dat);
		}
		public Appraiser(int id)
		{
			this.id = id;
		}
		/// <summary>
		/// Debugs this instance of Appraiser class via standart unity Debug.Log
		/// </summary>
		public void debugConsole()
		{
			for (int i = 0; i < datas.Count; i++)
			{
				Debug.Log("Code:" + datas[i].code + " absenceRating" + datas[i].abs_rat_mul
				          +" WarnText:" + Language.ReadSentence(datas[i].warncode1, true));
				for (int j = 0; j < datas[i].workthresh.Length; j++)
				{
					Debug.Log("WorkThreshold"+ (j+ 1) + ": " + datas[i].workthresh[j] + " WarnText" + Language.ReadSentence(datas[i].warncodes2[j], true) 
					          + " RatingMultiplier:" + datas[i].ratcf[j]);
				}
			}
		}
		/// <summary>
		/// Appraises specified item according to profiles from <see cref="datas"/>.
		/// </summary>
		/// <param name="item">TechnicItem and all child items to appraise.</param>
		public AppraiseResult Check(TechnicItem item)
		{
			AppraiseResult ar = new AppraiseResult();
			float allcoeffmul = 1;
			List<int> dialogs = new List<int>();
			Dictionary<int, TechnicItem> tech = new Dictionary<int, TechnicItem>();
			tech.Add(item.code, item);
			//resolve hierarchy into flat tree.
			void addAttachments(TechnicItem it)
			{
				for (int i = 0 ; i < it.attachments.Count; i++)
				{
					// Dictionary.Add throws on a repeated key, so every code in the attachment
					// tree, including the root's, must be unique.
					tech.Add(it.attachments[i].code, it.attachments[i]);
					addAttachments(it.attachments[i]);
				}
			}
			addAttachments(item);
			float weighted = 0, allweight = 0;
			Utils.Modify(datas, (ItemData x)=> //for all profiles in this.datas
			{
				if (tech.ContainsKey(x.code)) //if such item exist
				{
					// Wear below 0.02 counts as absent. Its warning is taken from warncodes2[0],
					// so the threshold loop below starts at index 1.
					if (tech[x.code].weartear < 0.02f) // if this item is absent
					{
						allcoeffmul *= x.abs_rat_mul; // nuulify all rating
						dialogs.Add(x.warncodes2[0]);
						return;
					}
					// The first threshold that wear falls below decides this part's weight and
					// warning. The early return then ends processing for this profile only.
					for (int j = 1; j < x.workthresh.Length; j++) //append weighted rating and check for warnings.
					{
						if (tech[x.code].weartear < x.workthresh[j])
						{
							weighted += tech[x.code].weartear * x.ratcf[j];
							allweight += x.ratcf[j];
							dialogs.Add(x.warncodes2[j]);
							return;
						}
					}
				}
				// Reached when the part is not in the tree, and also when it is present but its
				// wear is not below any threshold. Either way the absence multiplier and warncode1
				// apply.
				allcoeffmul *= x.abs_rat_mul;
				dialogs.Add(x.warncode1);
			});
			ar.warningTextCodes = dialogs.ToArray ();
			// The rating is the ratcf-weighted mean of wear over the parts that matched a
			// threshold, scaled by the collected absence multipliers (0 when none matched).
			// For example, wear 0.3 with weight 1 and wear 0.05 with weight 1 give
			// 0.175.
			ar.rating = (allweight > 0 ? weighted / allweight : 0f) * allcoeffmul;
			return ar;
		}
		static char peek (ref string d, ref int c)
		{
			return d[c];
		}
		private static int parseNum (string d, ref int c)
		{
			int pos1 = c, len = 0;
			// A number written as "r(3,5,7)" yields one of the listed values, picked at random
			// each time the description is parsed.
			if (peek (ref d, ref c) == 'r')
			{
				List<int> nums = new List<int>();
				c++;
				while (peek (ref d, ref c) != ')') // read ints before );
				{
					// Skips the '(' or ',' that comes before each listed value.
					c++;
					pos1 = c;
					len = 0;
					while (char.IsNumber (peek (ref d, ref c)))
					{
						len++;
						c++;
					}
					nums.Add(Int32.Parse(d.Substring(pos1, len)));
				}
				// Steps past the ')' that ends the random list.
				c++;
				return nums[UnityEngine.Random.Range(0, nums.Count)];
			}
			while (Char.IsNumber (peek (ref d, ref c)))
			{
				len++;
				c++;
			}
			// Reads a run of digits only, so signs and decimal points are not accepted; percents
			// are written as whole numbers.
			return Int32.Parse (d.Substring (pos1, len));
		}
	}
}
