/*
 * Shows short coloured messages on a Text component. Each message fades in over 0.1 s, stays for 2
 * s and fades out over 0.1 s. A SingleCoroutine lets only one message play at a time. A message
 * that arrives during playback is dropped unless it is queued, in which case it plays after the
 * current one. Colours come from a static map of ErrorType values.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ErrorHandler : MonoBehaviour
{
    static Dictionary<ErrorType, Color> ercol;
    static ErrorHandler()
    {
        ercol = new Dictionary<ErrorType, Color>();
        ercol.Add(ErrorType.Neutral, new Color(1,1,0.6f));
        ercol.Add(ErrorType.Positive, new Color(0.6f, 1, 0.6f));
        ercol.Add(ErrorType.Negative, new Color(1, 0.6f, 0.6f));
    }

    private SingleCoroutine corut;
    private Text texter;
    private void Awake()
    {
        corut = new SingleCoroutine(this);
        texter = GetComponent<Text>();
    }

    IEnumerator shower()
    {
        var col = texter.color;
        col.a = 0;
        texter.color = col;
        float timer = 0;
        while (timer < 0.1f)
        {
            timer += Time.deltaTime;
            // Alpha rises in proportion to elapsed time. With 0.02 s frames it goes 0.2, 0.4, …
            // and is then set to exactly 1 after the loop.
            col.a = timer / 0.1f;
            texter.color = col;
            yield return null;
        }
        col.a = 1;texter.color = col;
        yield return new WaitForSeconds(2);
        timer = 0;
        while (timer < 0.1f)
        {
            timer += Time.deltaTime;
            col.a = 1f - timer / 0.1f;
            texter.color = col;
            yield return null;
        }
        col.a = 0; texter.color = col;
        // The coroutine is ended before the next queued message starts, so that start is accepted.
        corut.EndCoroutine();

        Tuple<string, ErrorType> data;
        if (queue.Count > 0 && (data = queue.Dequeue()) != null)
        {
            texter.text = data.Item1;
            texter.color = ercol[data.Item2];
            corut.StartCoroutine(shower());
        }
    }

    public void ShowError(int code, ErrorType ertype = ErrorType.Neutral, bool queued = false)
    { ShowError(Language.ReadSentence(code), ertype, queued); }

    /// <summary>
    /// The colour lookup throws for any ErrorType missing from the three map entries.
    /// </summary>
    public void ShowError(string text, ErrorType ertype, bool queued = false)
    {
        if (!corut.started)
        {
            texter.text = text;
            texter.color = ercol[ertype];
            corut.StartCoroutine(shower());
        }
        else if(queued)
            queue.Enqueue(new Tuple<string, ErrorType>(text, ertype));
    }

    Queue<Tuple<string, ErrorType>> queue = new Queue<Tuple<string, ErrorType>>();
}
