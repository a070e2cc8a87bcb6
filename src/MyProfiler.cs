/*
 * Records named time spans with a Stopwatch into per-frame and fixed-update event arrays, and
 * draws them as bar charts. StartPoint stores the start tick and returns a slot index, with the
 * sign bit set for fixed-update slots. StopPoint writes the elapsed ticks into that slot.
 * FixedUpdate counts fixed steps and captures how many fixed events make up one step. LateUpdate
 * copies the live context into a snapshot and clears the counters, and OnGUI draws only from that
 * snapshot, so it shows the last completed frame. Awake must run first to start the clock.
 */
#define DEBUG_INFO

using UnityEngine;
using System.Collections.Generic;
using System.Diagnostics;

public class MyProfiler {
    /// <summary>
    /// One timed span. m_Delay stays -1 from StartPoint until SetEnd is called, and OnGUI shows
    /// such negative delays as Err.
    /// </summary>
    public struct EventInfo {
        public long m_Start;
        public long m_Delay;
        public string m_Name;
        public int m_Tag;

        public void	SetEnd(long t) {
            m_Delay = t - m_Start;
        }
    }

    /// <summary>
    /// Tag names indexed by tag id. Slot 0 is preset, so tag 0 always exists and ReserveTag hands
    /// out ids from 1.
    /// </summary>
    private class TagNameArray : List<string> {
        public TagNameArray(int nb) : base(nb) {
            Add("Tag0"); // 0
        }
    }
    private static TagNameArray ms_TagName = new TagNameArray(64);

    /// <summary>
    /// Event buffers for one frame. Each array holds 1024 events, and further StartPoint calls get
    /// mc_InvalidIndex. m_LoopLengthFixedUpdate is the number of fixed events in one step, so event
    /// l*length+i is event i of step l.
    /// </summary>
    private class EventsContext {
        public EventInfo[]  m_Events = new EventInfo[1024];
        public EventInfo[]  m_FixedEvents = new EventInfo[1024];
        public int          m_Count = 0;
        public int          m_FixedCount = 0;
        public long         m_DelayBetweenLateUpdate = 10;
        public long         m_LastLateUpdateStart = 0;
        public int          m_NbLoopFixedUpdate = 0;    // could be more than 1 if executed several times per frame
        public int          m_LoopLengthFixedUpdate = 0;

        /// <summary>
        /// Copies whole arrays rather than just the used part. EventInfo is a struct, so the
        /// destination gets its own values, which later StartPoint calls on the source cannot
        /// change.
        /// </summary>
        public void CopyTo(EventsContext dst) {
            System.Array.Copy(m_Events, dst.m_Events, m_Events.Length);
            System.Array.Copy(m_FixedEvents, dst.m_FixedEvents, m_FixedEvents.Length);
            dst.m_Count = m_Count;
            dst.m_FixedCount = m_FixedCount;
            dst.m_DelayBetweenLateUpdate = m_DelayBetweenLateUpdate;
            dst.m_LastLateUpdateStart = m_LastLateUpdateStart;
            dst.m_NbLoopFixedUpdate = m_NbLoopFixedUpdate;
            dst.m_LoopLengthFixedUpdate = m_LoopLengthFixedUpdate;
        }
    }
    /// <summary>
    /// Live context, filled by StartPoint and StopPoint during the frame.
    /// </summary>
    private static EventsContext ms_EventContext = new EventsContext();
    /// <summary>
    /// Snapshot written only by LateUpdate and read only by OnGUI.
    /// </summary>
    private static EventsContext ms_EventContextGUI = new EventsContext();

    // mask 0x80000000 indicate a fixedupdate index
    private const int mc_FixedIndexMask = System.Int32.MinValue;
    /// <summary>
    /// Returned when a buffer is full, and ignored by StopPoint and GetDelayMs. As a mask it also
    /// clears the sign bit to recover a fixed slot index: (5 | mc_FixedIndexMask) &amp;
    /// mc_InvalidIndex gives 5.
    /// </summary>
    public const int mc_InvalidIndex = 0x7FFFFFFF;

    /// <summary>
    /// Slot of the outermost open fixed event, or -1. While it is set, every StartPoint is stored
    /// as fixed, so spans nested inside a fixed span land in the same array.
    /// </summary>
    private static int      ms_FirstFixed = -1;

    private static Stopwatch   ms_stopWatch = new Stopwatch();

    /// <summary>
    /// Appends without checking for duplicates, so reserving the same name twice yields two tags.
    /// Every recorded tag must stay below the name count, because OnGUI uses it to index per-tag
    /// arrays.
    /// </summary>
    public static int ReserveTag(string name) {
        ms_TagName.Add(name);
        return ms_TagName.Count - 1;
    }

    /// <summary>
    /// Restarts the clock from zero, so ticks taken earlier through GetTicks or stored in events no
    /// longer compare with new ones.
    /// </summary>
    public static void Awake() {
        ms_stopWatch.Reset();
        ms_stopWatch.Start();
    }
    public static void Start() {
    }

    /// <summary>
    /// Converts Stopwatch ticks to milliseconds; with a frequency of 1,000,000 ticks per second,
    /// 16000 ticks gives 16 ms.
    /// </summary>
    private static float dtToMS(long dt) {
        return ((float)dt) * 1000.0f / Stopwatch.Frequency;
    }

    /// <summary>
    /// Conditional calls are removed wherever DEBUG_INFO is not defined in the calling file; the
    /// #define at the top only covers calls made here, such as StopPoint at the end of OnGUI. OnGUI
    /// times itself in the live context, so its own bar appears in a later snapshot.
    /// </summary>
    [Conditional("DEBUG_INFO")]
    public static void OnGUI() {
        if (MyDebug.ms_DebugDisplay == 0)
            return;

        int self = StartPoint(false, "MyProfiler::OnGUI");

        // quite ugly way to display time events but useful
        Event    e = Event.current;
        long    dt = 0;

        EventsContext ctxt = ms_EventContextGUI;

        // copy some variables as they are used in this gui code while being updated in another
        // Warning: do not access these variables from public methods besides OnGUI

        EventInfo[] frameEvents = null;
        EventInfo[] fixedEvents = null;
        int[]   counts = null;

        Rect    rInfo = new Rect();
        Rect    rArea = new Rect();

        int     iInfo = -1;
        bool    bInfoFixed = false;
        bool    bInfoAccumulated = false;
        int     infoAccumulatedCount = 0;
        long    infoAccumulatedTotal = 0;

        Color color = Color.yellow;
        GUI.backgroundColor = color;
        GUI.color = color;
        GUI.contentColor = color;

        int draw = 0;

        // Part 0 draws frame events, part 1 their per-tag sums, part 2 fixed events and part 3
        // their sums. Fixed parts start at mid-screen, and each sum part reuses the arrays, counts
        // and draw position left by the part before it.
        for (int part = 0; part < 4; part++) {
            int count;
            EventInfo[] evs;
            EventInfo[] accumulate_evs = null;
            float x;
            bool bFixed = part >= 2;

            if (bFixed) {
                count = ctxt.m_LoopLengthFixedUpdate;
                evs = ctxt.m_FixedEvents;
                x = Screen.width * 0.5f;
            }
            else {
                count = ctxt.m_Count;
                evs = ctxt.m_Events;
                x = 0.0f;
            }
            bool bAccumulate = 0 != (part & 1);
            if (bAccumulate) {
                GUI.backgroundColor = (Color.red + Color.yellow) * 0.5f;

                if (bFixed)
                    evs = fixedEvents;
                else
                    evs = frameEvents;
                // Per-tag arrays are sized by the tag count, so a sum pass walks tag ids, not
                // event slots.
                count = evs.Length;
            }
            else {
                GUI.backgroundColor = color;

                if (bFixed) {
                    accumulate_evs = fixedEvents = new EventInfo[ms_TagName.Count];
                }
                else {
                    accumulate_evs = frameEvents = new EventInfo[ms_TagName.Count];
                }
                // Recreated for part 2, so part 3 reads fixed-event counts only.
                counts = new int[ms_TagName.Count];
                draw = 0;
            }

            if (count > 0) {
                float   sz = Screen.height * 0.5f;
                Rect r = new Rect(0.0f, Screen.height - sz, Screen.width, sz);
                GUI.BeginGroup(r);
                for (int index = 0; index < count; index++) {
                    // 16 ms is a 60 fps
                    EventInfo   event_info = evs[index];

                    if (bAccumulate) {
                        if (event_info.m_Name == null)
                            continue;
                    }
                    else {
                        // Sums delays per tag and keeps the latest name; tags with no event this
                        // frame keep a null name and are skipped in the sum pass. dt collects the
                        // Tot value, covering frame events and the events of one fixed step.
                        accumulate_evs[event_info.m_Tag].m_Delay += event_info.m_Delay;
                        accumulate_evs[event_info.m_Tag].m_Name = event_info.m_Name;
                        counts[event_info.m_Tag]++;
                        dt += event_info.m_Delay;
                    }

                    // tag 0 is the main tag
                    if ((bAccumulate && index != 0) || (!bAccumulate && event_info.m_Tag == 0)) {

                        long orig_delay = event_info.m_Delay;
                        int loopCount = 1;
                        long totalTicks = orig_delay;
                        if (bAccumulate)
                            loopCount = counts[index];
                        else if (bFixed && ctxt.m_NbLoopFixedUpdate > 1 && count == ctxt.m_LoopLengthFixedUpdate) {
                            // consolidate fixed updates
                            for (int l = 1; l < ctxt.m_NbLoopFixedUpdate; l++) {
                                int ev2 = l*ctxt.m_LoopLengthFixedUpdate + index;
                                if (ev2 < ctxt.m_FixedCount) {
                                    EventInfo   event_infoLoop = evs[ev2];
                                    if (event_infoLoop.m_Name == event_info.m_Name) {
                                        orig_delay += event_infoLoop.m_Delay;
                                        loopCount++;
                                    }
                                }
                            }
                            totalTicks = orig_delay;
                            orig_delay /= loopCount;
                        }

                        float f = dtToMS(orig_delay);
                        if (orig_delay < 0)
                            f = 16.0f;
                        // Bars rise 10 pixels per millisecond above a 20-pixel base, so 16 ms,
                        // also used for unfinished events, gives a bar 180 pixels tall, 40 pixels
                        // wide and placed by draw.
                        float y = f * 10.0f;
                        Rect bounds = new Rect(x + draw * 40, sz - 20.0f - y, 40, 20 + y);
                        string s = (orig_delay >= 0) ? f.ToString("0.00") : "Err";
                        if (bAccumulate)
                            GUI.TextField(bounds, s);
                        else
                            GUI.Box(bounds, s);

                        // The last bar under the mouse wins; its index, mode, count and total
                        // ticks are kept for the tooltip drawn after all parts.
                        if (bounds.Contains(e.mousePosition)) {
                            rInfo = new Rect(e.mousePosition.x + 10, e.mousePosition.y - 64, 200, 20);
                            rArea = r;
                            iInfo = index;
                            bInfoFixed = bFixed;
                            bInfoAccumulated = bAccumulate;
                            infoAccumulatedCount = loopCount;
                            infoAccumulatedTotal = totalTicks;
                        }
                        // A second box of the same width shows the summed time of the merged fixed
                        // steps, drawn over the averaged bar.
                        if (bFixed && !bAccumulate && loopCount > 1) {
                            f = dtToMS(totalTicks);
                            y = f * 10.0f;
                            bounds = new Rect(x + draw * 40, sz - 20.0f - y, 40, 20 + y);
                            GUI.Box(bounds, f.ToString());
                        }

                        draw++;
                    }
                }
                GUI.EndGroup();
            }
        }
        // display total delta

        GUI.backgroundColor = color;
        GUI.TextField(new Rect(Screen.width - 80, Screen.height - 60, 100, 20), "Tot:" + dtToMS(dt).ToString("0.00"));

        // draw infos if needed
        GUI.BeginGroup(rArea);
        // rArea stays empty when nothing is hovered. A raw hit reads the snapshot arrays, and a
        // sum hit reads the per-tag arrays.
        if (iInfo >= 0) {
            float   f = dtToMS(infoAccumulatedTotal);
            EventInfo   event_info;
            if (bInfoAccumulated) {
                event_info = bInfoFixed ? fixedEvents[iInfo] : frameEvents[iInfo];
            }
            else {
                event_info = bInfoFixed ? ctxt.m_FixedEvents[iInfo] : ctxt.m_Events[iInfo];
            }
            // Grows the box upward by one text line for the name.
            rInfo.y -= 16;
            rInfo.height += 16;
            string s = (bInfoFixed ? "FixedUpdate" : string.Empty);
            if (bInfoFixed )
            {
                s = f.ToString("0.00") +" / "+ infoAccumulatedCount + " " + s;
            }
            else
            {
                s = infoAccumulatedCount + " " + s;
            }
            if (bInfoAccumulated)
            {
                if (iInfo == 0)
                    GUI.TextField(rInfo, s + "Total");
                else
                    GUI.TextField(rInfo, s + " Tag(s) sum :\n" + event_info.m_Name);
            }
            else {
                GUI.TextField(rInfo, s + ":\n" + event_info.m_Name);
            }

        }

        GUI.EndGroup();

        StopPoint(self);
    }

    /// <summary>
    /// Must run once per frame after all of the frame's events. Clearing the live counters makes
    /// this frame's slot indexes stale, since the next frame's StartPoint calls overwrite those
    /// slots.
    /// </summary>
    [Conditional("DEBUG_INFO")]
    public static void LateUpdate() {
        long cur_time = ms_stopWatch.ElapsedTicks;
        EventsContext ctxt = ms_EventContext;
        EventsContext ctxtGUI = ms_EventContextGUI;

        ctxt.m_DelayBetweenLateUpdate = cur_time - ctxt.m_LastLateUpdateStart;

        ms_EventContext.CopyTo(ctxtGUI);
        if (ctxt.m_LoopLengthFixedUpdate == 0) {
            ctxtGUI.m_NbLoopFixedUpdate = ctxt.m_NbLoopFixedUpdate;
        }
        else {
            // Counts a trailing partial fixed step: with 4 events per step and 10 fixed events, 10
            // % 4 = 2, so 2 counted steps become 3.
            ctxtGUI.m_NbLoopFixedUpdate = ctxt.m_NbLoopFixedUpdate + ((ctxt.m_FixedCount % ctxt.m_LoopLengthFixedUpdate > 0) ? 1 : 0);
        }
        // With a single step, FixedUpdate never captured a length, so the whole fixed count is
        // that length. With no steps, the length stays 0 and the fixed parts draw nothing.
        if (ctxt.m_NbLoopFixedUpdate == 1) {
            ctxtGUI.m_LoopLengthFixedUpdate = ctxt.m_FixedCount;
        }
        else {
            ctxtGUI.m_LoopLengthFixedUpdate = ctxt.m_LoopLengthFixedUpdate;
        }

        ctxt.m_Count = 0;
        ctxt.m_LastLateUpdateStart = cur_time;

        ctxt.m_FixedCount = 0;
        ctxt.m_NbLoopFixedUpdate = 0;
        ctxt.m_LoopLengthFixedUpdate = 0;
    }

    /// <summary>
    /// Call once per fixed step before that step's events. On the second call of a frame, the fixed
    /// events recorded so far are taken as one step's length, and later steps are assumed to match
    /// it.
    /// </summary>
    [Conditional("DEBUG_INFO")]
    public static void FixedUpdate() {
        if (ms_EventContext.m_NbLoopFixedUpdate == 1) {
            ms_EventContext.m_LoopLengthFixedUpdate = ms_EventContext.m_FixedCount;
        }
        ms_EventContext.m_NbLoopFixedUpdate++;
    }

    /// <summary>
    /// Takes its name from the tag table, so tag must come from ReserveTag or be 0.
    /// </summary>
    public static int StartPoint(bool bFixed, int tag) {
        return StartPoint(bFixed, ms_TagName[tag], tag);
    }
    /// <summary>
    /// Records under tag 0, the tag drawn as individual bars.
    /// </summary>
    public static int StartPoint(bool bFixed, string name) {
        return StartPoint(bFixed, name, 0);
    }
    /// <summary>
    /// Returns the index to pass to StopPoint and GetDelayMs; mc_InvalidIndex means the buffer was
    /// full and nothing is timed.
    /// </summary>
    public static int StartPoint(bool bFixed, string name, int tag) {
        EventsContext   ctxt = ms_EventContext;

        // nested fix updates
        if (ms_FirstFixed >= 0) {
            bFixed = true;
        }

        EventInfo   infos;

        infos.m_Name = name;
        infos.m_Tag = tag;
        long    cur_time = ms_stopWatch.ElapsedTicks;
        infos.m_Start = cur_time;
        infos.m_Delay = -1;

        if (bFixed) {
            if (ctxt.m_FixedCount >= ctxt.m_FixedEvents.Length)
                return mc_InvalidIndex;

            ctxt.m_FixedEvents[ctxt.m_FixedCount] = infos;
            ctxt.m_FixedCount++;
            // Only the first open fixed event is remembered, so nested ones do not end
            // forced-fixed recording when they stop.
            if (ms_FirstFixed < 0) {
                ms_FirstFixed = ctxt.m_FixedCount - 1;
            }
            return (ctxt.m_FixedCount - 1) | mc_FixedIndexMask;
        }
        else {
            if (ctxt.m_Count >= ctxt.m_Events.Length)
                return mc_InvalidIndex;

            ctxt.m_Events[ctxt.m_Count] = infos;
            ctxt.m_Count++;

            return ctxt.m_Count-1;
        }
    }

        /// <summary>
        /// Writes the elapsed ticks into the slot; stopping the outermost fixed event ends
        /// forced-fixed recording. An index from before the last LateUpdate may now point at a
        /// different event.
        /// </summary>
        [Conditional("DEBUG_INFO")]
    public static void StopPoint(int index) {
        long    cur_time = ms_stopWatch.ElapsedTicks;
        EventsContext   ctxt = ms_EventContext;

        if (index == mc_InvalidIndex)
            return;

        if ((index & mc_FixedIndexMask) != 0) {
            index &= mc_InvalidIndex;

            ctxt.m_FixedEvents[index].SetEnd(cur_time);
            if (index == ms_FirstFixed) {
                ms_FirstFixed = -1;
            }
        }
        else {
            ctxt.m_Events[index].SetEnd(cur_time);
        }

    }

    /// <summary>
    /// Returns the recorded span in milliseconds, 0 for mc_InvalidIndex, and a small negative value
    /// for an event not yet stopped.
    /// </summary>
    public static float GetDelayMs(int index) {
        EventsContext   ctxt = ms_EventContext;

        if (index == mc_InvalidIndex)
            return 0.0f;

        long    delay = 0;
        if ((index & mc_FixedIndexMask) != 0) {
            index &= mc_InvalidIndex;

            delay = ctxt.m_FixedEvents[index].m_Delay;
        }
        else {
            delay = ctxt.m_Events[index].m_Delay;
        }

        return dtToMS(delay);
    }

    /// <summary>
    /// GetTicks and GetDelayMsSinceTicks time spans without using event slots or the buffer limit;
    /// the ticks are comparable only until Awake restarts the clock.
    /// </summary>
    public static long GetTicks() {
        return ms_stopWatch.ElapsedTicks;
    }

    public static float GetDelayMsSinceTicks(long t) {
        return dtToMS(ms_stopWatch.ElapsedTicks - t);
    }
}
