// Stand-in for the Spine runtime (Spine AnimationState, TrackEntry, Event): keeps the current and queued animation of each track and raises Complete as game time passes.
using System.Collections.Generic;

namespace Spine
{
    public class TrackEntry
    {
        // Public here; the game reads this field, which the real runtime keeps internal.
        public SpineAnimation animation;
        public int TrackIndex;
        public bool Loop;
        // Seconds before the track time starts to run (a queued entry waits for its turn first).
        public float Delay;
        public float TrackTime;

        // The AddAnimation delay: > 0 counts from the start of the previous entry, <= 0 from its end.
        internal float queueDelay;
        internal bool completed;

        public event AnimationState.TrackEntryDelegate Complete;

        internal void OnComplete()
        {
            if (Complete != null)
                Complete(this);
        }
    }

    public class EventData
    {
        public EventData(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    // An event keyed in an animation; the art is not in the sources, so none is ever raised.
    public class Event
    {
        public Event(EventData data)
        {
            Data = data;
        }

        public EventData Data { get; }
    }

    public class AnimationState
    {
        public delegate void TrackEntryDelegate(TrackEntry trackEntry);
        public delegate void TrackEntryEventDelegate(TrackEntry trackEntry, Spine.Event e);

        public event TrackEntryDelegate End;
        public event TrackEntryEventDelegate Event;

        private readonly SkeletonData data;
        private readonly SortedDictionary<int, TrackEntry> current = new SortedDictionary<int, TrackEntry>();
        private readonly Dictionary<int, List<TrackEntry>> queued = new Dictionary<int, List<TrackEntry>>();

        public AnimationState(SkeletonData data)
        {
            this.data = data;
        }

        public TrackEntry GetCurrent(int trackIndex)
        {
            TrackEntry entry;
            return current.TryGetValue(trackIndex, out entry) ? entry : null;
        }

        public TrackEntry SetAnimation(int trackIndex, string animationName, bool loop)
        {
            queued.Remove(trackIndex);
            TrackEntry old = GetCurrent(trackIndex);
            TrackEntry entry = NewEntry(trackIndex, animationName, loop);
            current[trackIndex] = entry;
            if (old != null)
                OnEnd(old);
            return entry;
        }

        public TrackEntry AddAnimation(int trackIndex, string animationName, bool loop, float delay)
        {
            TrackEntry entry = NewEntry(trackIndex, animationName, loop);
            if (GetCurrent(trackIndex) == null)
            {
                entry.Delay = delay > 0f ? delay : 0f;
                current[trackIndex] = entry;
                return entry;
            }
            entry.queueDelay = delay;
            List<TrackEntry> queue;
            if (!queued.TryGetValue(trackIndex, out queue))
                queued[trackIndex] = queue = new List<TrackEntry>();
            queue.Add(entry);
            return entry;
        }

        public void ClearTracks()
        {
            List<TrackEntry> ended = new List<TrackEntry>(current.Values);
            current.Clear();
            queued.Clear();
            foreach (TrackEntry entry in ended)
                OnEnd(entry);
        }

        /// <summary>
        /// Moves every track on by delta seconds: Complete is raised each time an entry's duration
        /// has passed (once for a non-looping one), and a queued entry takes over when its turn comes.
        /// </summary>
        public void Update(float delta)
        {
            foreach (int track in new List<int>(current.Keys))
            {
                TrackEntry entry = GetCurrent(track);
                if (entry == null || delta <= 0f)
                    continue;
                float time = delta;
                if (entry.Delay > 0f)
                {
                    float wait = entry.Delay < time ? entry.Delay : time;
                    entry.Delay -= wait;
                    time -= wait;
                }
                float before = entry.TrackTime;
                entry.TrackTime += time;
                float duration = entry.animation.duration;
                int laps;
                if (entry.Loop)
                    laps = duration > 0f ? (int)(entry.TrackTime / duration) - (int)(before / duration) : (time > 0f ? 1 : 0);
                else
                    laps = !entry.completed && entry.TrackTime >= duration ? 1 : 0;
                for (int i = 0; i < laps && GetCurrent(track) == entry; i++)
                {
                    entry.completed = true;
                    entry.OnComplete();
                }

                // A handler may have changed the track; the queue then belongs to the new entry.
                List<TrackEntry> queue;
                if (GetCurrent(track) != entry || !queued.TryGetValue(track, out queue) || queue.Count == 0)
                    continue;
                TrackEntry next = queue[0];
                float startAt = next.queueDelay > 0f ? next.queueDelay : duration + next.queueDelay;
                bool turn = next.queueDelay <= 0f && entry.Loop ? laps > 0 : entry.TrackTime >= startAt;
                if (!turn)
                    continue;
                queue.RemoveAt(0);
                if (!entry.Loop && entry.TrackTime > startAt)
                    next.TrackTime = entry.TrackTime - startAt;
                current[track] = next;
                OnEnd(entry);
            }
        }

        private TrackEntry NewEntry(int trackIndex, string animationName, bool loop)
        {
            TrackEntry entry = new TrackEntry();
            entry.animation = data.FindAnimation(animationName);
            entry.TrackIndex = trackIndex;
            entry.Loop = loop;
            return entry;
        }

        private void OnEnd(TrackEntry entry)
        {
            if (End != null)
                End(entry);
        }
    }
}
