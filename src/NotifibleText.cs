/*
 * Shows timed notifications on a Text, then restores the main text. An immediate notification goes
 * first, then queued ones in order, each held for its duration. The coroutine runs on GlobalLoader
 * when it exists, otherwise on the given behaviour.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class NotifibleText
{
    private GlobalLoader loader;
    private Text text;
    private string maintext;
    private SingleCoroutine corut;

    private OrderData immediate;
    private struct OrderData
    {
        public string txt;
        public float duration;
        public bool Null { get { return string.IsNullOrEmpty(txt); } }
        public void Clear() { txt = string.Empty; }
    }
    private Queue<OrderData> datas = new Queue<OrderData>();
    public NotifibleText(Text text, MonoBehaviour beh = null)
    {
        loader = Sing<GlobalLoader>.get;
        this.text = text;
        if (loader == null)
            corut = new SingleCoroutine(beh);
        else corut = new SingleCoroutine(loader);
    }

    void ReturnMainText()
    {
        text.text = maintext;
    }
    void StartProcess()
    { 
        corut.StartCoroutine(enumer(), () => ReturnMainText());
    }

    public void AddNotify(string txt, float duration, bool ordered, bool immediate = false)
    {
         OrderData order = new OrderData() { txt = txt, duration = duration };
        if (immediate)
        {
            this.immediate = order;
            StartProcess();
        }
        else
        {
            // Struct equality drops a notification whose text and duration are already queued. An
            // unordered one is queued only when the queue is empty.
            if (datas.Contains(order)) return;
            if (ordered) datas.Enqueue(order);
            else if (datas.Count <= 0) datas.Enqueue(order);
            if (!corut.started) StartProcess();
        }
    }

    public void SetMainText(string text)
    {
        maintext = text;
        // While notifications run, the new main text waits until the process ends.
        if (!corut.started) ReturnMainText();
    }

    private IEnumerator enumer()
    {
        if (!immediate.Null)
        {
            text.text = immediate.txt;
            float dur = immediate.duration;
            // Cleared before waiting, so a later immediate notification is not shown twice.
            immediate.Clear();
            yield return new WaitForSeconds(dur);
        }

        while (datas.Count > 0)
        {
            OrderData order = datas.Dequeue();
            text.text = order.txt;
            yield return new WaitForSeconds(order.duration);
        }

        corut.EndCoroutine();
    }
}
