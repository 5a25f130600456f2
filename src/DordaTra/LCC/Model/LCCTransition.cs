/*
 * Models linked scenes: an LCCTransition holds a list of spaces, each named by a guid and typed as
 * master, slave or neither, and each space holds Link records that join two guids. Adding a space
 * re-sorts the list so masters come first. Removing a space also removes its links from whichever
 * remaining spaces sit at either end of them. A Link stores data for both of its ends, and GetDoor
 * turns it into the view from one end. All lookups compare guid strings with ordinal equality and
 * act on the first match.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using DordaTra.LCC.App;

namespace DordaTra.LCC.Model
{
    /// <summary>
    /// The spaces list stays null until the first AddOrReplaceTransitionSpace or until it is
    /// assigned from outside, so every method checks for null before reading it.
    /// </summary>
    public class LCCTransition
    {
        public List<LCCTransitionSpace> transitions { get; set; }

        /// <summary>
        /// Returns the first space whose type is "master"; Sorting keeps masters at the front.
        /// </summary>
        public LCCTransitionSpace GetMasterTransitionSpace()
        {
            if (transitions == null || transitions.Count == 0)
            {
                return null;
            }

            for (int i = 0, length = transitions.Count; i < length; i++)
            {
                LCCTransitionSpace transitionSpace = transitions[i];
                // The type string is parsed on each call, so a space with an unknown or null type
                // is never a master; with several masters, the first in list order wins.
                if (transitionSpace.GetRelationType() == RelationType.Master)
                {
                    return transitionSpace;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the first space whose guid matches; a null guid matches a space whose guid is
        /// also null.
        /// </summary>
        public LCCTransitionSpace GetTransitionSpace(string guid)
        {
            if (transitions == null || transitions.Count == 0)
            {
                return null;
            }
            for (int i = 0, length = transitions.Count; i < length; i++)
            {
                LCCTransitionSpace transitionSpace = transitions[i];
                if (transitionSpace.guid == guid)
                {
                    return transitionSpace;
                }
            }
            return null;
        }
        /// <summary>
        /// Uses the same scan as GetTransitionSpace, so it is equivalent to
        /// GetTransitionSpace(guid) != null.
        /// </summary>
        public bool ExistTransitionSpace(string guid)
        {
            if (transitions == null || transitions.Count == 0)
            {
                return false;
            }
            for (int i = 0, length = transitions.Count; i < length; i++)
            {
                LCCTransitionSpace transitionSpace = transitions[i];
                if (transitionSpace.guid == guid)
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// 存在就覆盖
        /// </summary>
        /// <param name="target"></param>
        /// <param name="forceAdd"></param>
        public void AddOrReplaceTransitionSpace(LCCTransitionSpace target, bool forceAdd = false)
        {
            if (transitions == null)
            {
                transitions = new List<LCCTransitionSpace>();
                transitions.Add(target);
                // Sorting a single item does nothing; the sort is kept here so every path leaves
                // masters first.
                transitions.Sort(Sorting);
            }
            else
            {
                // forceAdd allows duplicate guids; GetTransitionSpace and RemoveTransitionSpace
                // then reach only the first of them after sorting.
                if (forceAdd)
                {
                    transitions.Add(target);
                    transitions.Sort(Sorting);
                }
                else
                {
                    //查找旧 
                    int oldIndex = -1;
                    for (int i = 0, length = transitions.Count; i < length; i++)
                    {
                        if (transitions[i].guid == target.guid)
                        {
                            oldIndex = i;
                            break;
                        }
                    }
                    // Replacing only drops the old entry; unlike RemoveTransitionSpace, it leaves
                    // any links to the old space in other spaces untouched, and the new target
                    // keeps only its own links.
                    if (oldIndex >= 0)
                    {
                        transitions.RemoveAt(oldIndex);
                    }
                    transitions.Add(target);
                    // The appended target takes whatever slot the sort gives it: ahead of every
                    // non-master if it is a master, otherwise among the non-masters in no fixed
                    // order.
                    transitions.Sort(Sorting);
                }
            }
        }

        /// <summary>
        /// Puts masters first and treats all others as equal. List.Sort is not stable, so order
        /// among non-masters can change on every add. Two spaces of one type compare as equal.
        /// </summary>
        private static int Sorting(LCCTransitionSpace x, LCCTransitionSpace y)
        {
            // For example, Master vs Slave gives -1, Slave vs Master gives 1, and Slave vs Slave
            // gives 0.
            if (x.GetRelationType() == y.GetRelationType())
            {
                return 0;
            }
            if (x.GetRelationType() == RelationType.Master)
            {
                return -1;
            }
            if (y.GetRelationType() == RelationType.Master)
            {
                return 1;
            }
            // Reached when the types differ and neither is Master, such as Slave against None, so
            // slaves and untyped spaces are not ordered against each other.
            return 0;
        }

        /// <summary>
        /// Removing a space also strips its links from the other spaces that share them.
        /// </summary>
        public void RemoveTransitionSpace(string guid)
        {
            if (transitions == null || transitions.Count == 0)
            {
                return;
            }
            //查找旧 
            int index = -1;
            for (int i = 0, length = transitions.Count; i < length; i++)
            {
                if (transitions[i].guid == guid)
                {
                    index = i;
                    break;
                }
            }
            // An unknown guid changes nothing.
            if (index >= 0)
            {
                LCCTransitionSpace transitionSpace = transitions[index];
                transitions.RemoveAt(index);
                //移除对应的link
                List<Link> links = transitionSpace.links;
                if (links != null && links.Count > 0)
                {
                    for (int i = 0, length = transitionSpace.links.Count; i < length; i++)
                    {
                        Link link = transitionSpace.links[i];
                        // For example, when removing B that holds a link A to B, this calls
                        // RemoveTransitionLinkData("A", "B"), which strips that link from space
                        // A's list.
                        RemoveTransitionLinkData(link.from, link.to);
                    }
                }
            }
        }

        /// <summary>
        /// 移除任意Link
        /// </summary>
        /// <param name="fromGuid"></param>
        /// <param name="toGuid"></param>
        public void RemoveTransitionLinkData(string fromGuid, string toGuid)
        {
            // Direction matters: (A, B) does not remove a stored B to A link. In each space whose
            // guid equals either end, only the first exact match is removed.
            if (transitions == null || transitions.Count == 0)
            {
                return;
            }
            for (int i = 0, length = transitions.Count; i < length; i++)
            {
                LCCTransitionSpace transitionSpace = transitions[i];
                if (transitionSpace.guid == fromGuid || transitionSpace.guid == toGuid)
                {
                    List<Link> linkList = transitionSpace.links;
                    if (linkList != null && linkList.Count > 0)
                    {
                        int index = -1;
                        for (int j = 0, length2 = transitionSpace.links.Count; j < length2; j++)
                        {
                            Link link = transitionSpace.links[j];
                            if (link.from == fromGuid && link.to == toGuid)
                            {
                                index = j;
                                break;
                            }
                        }
                        if (index >= 0)
                        {
                            transitionSpace.links.RemoveAt(index);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// True as soon as any space has a non-empty links list, whether or not the guids at its
        /// ends still name spaces in the list.
        /// </summary>
        public bool AnyLinkExist()
        {
            if (transitions == null || transitions.Count == 0)
            {
                return false;
            }
            for (int i = 0, length = transitions.Count; i < length; i++)
            {
                List<Link> linkList = transitions[i].links;
                if (linkList != null && linkList.Count > 0)
                {
                    return true;
                }
            }
            return false;
        }
    }

    public class LCCTransitionSpace
    {
        public string type { get; set; }
        public string guid { get; set; }
        public string name { get; set; }
        public string lccFileName { get; set; }
        public string thumbnail { get; set; }
        public List<Link> links { get; set; }

        /// <summary>
        /// The switch compares exactly against Const.MASTER and Const.SLAVE, so a null or
        /// differently cased type gives None.
        /// </summary>
        public RelationType GetRelationType()
        {
            switch (type)
            {
                case Const.MASTER:
                    return RelationType.Master;
                case Const.SLAVE:
                    return RelationType.Slave;
            }
            return RelationType.None;
        }

        /// <summary>
        /// RelationType.None leaves type unchanged. Changing the type of a space already held by an
        /// LCCTransition does not re-sort that list; the masters-first order comes back only with
        /// the next add there.
        /// </summary>
        public void SetRelationType(RelationType relationType)
        {
            switch (relationType)
            {
                case RelationType.Master:
                    type = Const.MASTER;
                    break;
                case RelationType.Slave:
                    type = Const.SLAVE;
                    break;
            }
        }

        /// <summary>
        /// Unless forceAdd, a link with the same from and to is replaced and moved to the end; a
        /// reversed pair counts as different.
        /// </summary>
        public void AddOrReplaceLink(Link target, bool forceAdd = false)
        {
            if (links == null)
            {
                links = new List<Link>();
                links.Add(target);
            }
            else
            {
                // forceAdd can store the same pair twice; GetLink then returns the earlier one.
                if (forceAdd)
                {
                    links.Add(target);
                }
                else
                {
                    //查找旧 
                    int oldIndex = -1;
                    for (int i = 0, length = links.Count; i < length; i++)
                    {
                        Link link = links[i];
                        // Only the exact from and to pair is compared, so A to B and B to A can
                        // both be stored.
                        if (link.from == target.from && link.to == target.to)
                        {
                            oldIndex = i;
                            break;
                        }
                    }
                    if (oldIndex >= 0)
                    {
                        links.RemoveAt(oldIndex);
                    }
                    links.Add(target);
                }
            }
        }

        /// <summary>
        /// Matches in either direction; isFrom is false when the stored link runs from "to" to
        /// "from". It is also true when nothing is found.
        /// </summary>
        public Link GetLink(string from, string to, out bool isFrom)
        {
            isFrom = true;
            if (links == null || links.Count == 0)
            {
                return null;
            }
            // Links are checked in list order, and each is tested in both directions. If both A to
            // B and B to A are stored, whichever comes first decides the returned link and isFrom.
            for (int i = 0, length = links.Count; i < length; i++)
            {
                Link link = links[i];
                if (link.from == from && link.to == to)
                {
                    return link;
                }
                else if (link.from == to && link.to == from)
                {
                    isFrom = false;
                    return link;
                }
            }
            return null;
        }

        /// <summary>
        /// Matches only the from end and ignores the to end, returning the first such link;
        /// GetLinkByTo below does the same for the to end.
        /// </summary>
        public Link GetLinkByFrom(string _guid)
        {
            if (links == null || links.Count == 0)
            {
                return null;
            }
            for (int i = 0, length = links.Count; i < length; i++)
            {
                Link link = links[i];
                if (link.from == _guid)
                {
                    return link;
                }
            }
            return null;
        }

        public Link GetLinkByTo(string _guid)
        {
            if (links == null || links.Count == 0)
            {
                return null;
            }
            for (int i = 0, length = links.Count; i < length; i++)
            {
                Link link = links[i];
                if (link.to == _guid)
                {
                    return link;
                }
            }
            return null;
        }

        /// <summary>
        /// A guid at either end counts, so the result does not say which direction the link runs.
        /// </summary>
        public bool AlreadyLinked(string _guid)
        {
            if (links == null || links.Count == 0)
            {
                return false;
            }
            for (int i = 0, length = links.Count; i < length; i++)
            {
                Link link = links[i];
                if (link.to == _guid || link.from == _guid)
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Removes the first link between this space and toGuid, in either direction.
        /// </summary>
        public void RemoveLink(string toGuid)
        {
            if (links == null || links.Count == 0)
            {
                return;
            }
            int index = -1;
            for (int i = 0, length = links.Count; i < length; i++)
            {
                Link link = links[i];
                // Only links with this space's own guid at one end and toGuid at the other match;
                // the other space's copy of the link, if any, is left in place.
                if ((link.to == guid && link.from == toGuid) || (link.from == guid && link.to == toGuid))
                {
                    index = i;
                    break;
                }
            }
            if (index >= 0)
            {
                links.RemoveAt(index);
            }
        }
    }

    /// <summary>
    /// Each end of a link has its own guid, name, position, view position and view rotation, so a
    /// single record describes the door on both sides.
    /// </summary>
    public class Link : ICloneable
    {
        public string from { get; set; }
        public string fromName { get; set; }
        public float[] fromPosition { get; set; }
        public float[] fromViewPosition { get; set; }
        public float[] fromViewRotate { get; set; }
        public string to { get; set; }
        public string toName { get; set; }
        public float[] toPosition { get; set; }
        public float[] toViewPosition { get; set; }
        public float[] toViewRotate { get; set; }
        /// <summary>
        /// A guid that is neither end gives an empty Door. Null position arrays are passed to
        /// ToVector3 and ToQuaternion as they are.
        /// </summary>
        public Door GetDoor(string guid)
        {
            // The door takes the name and arrays of the end being asked for, and its to field
            // points at the other end. For example, for a link A to B, GetDoor("B") gives to =
            // "A", doorName = toName, and positions from the to arrays. When from equals to, this
            // first branch wins.
            if (guid == from)
            {
                return new Door() { guid = guid, link = this, to = to, doorName = fromName, position = fromPosition.ToVector3(), viewPosition = fromViewPosition.ToVector3(), viewRotate = fromViewRotate.ToQuaternion() };
            }
            if (guid == to)
            {
                return new Door() { guid = guid, link = this, to = from, doorName = toName, position = toPosition.ToVector3(), viewPosition = toViewPosition.ToVector3(), viewRotate = toViewRotate.ToQuaternion() };
            }
            return new Door();
        }

        /// <summary>
        /// Shallow copy: the position and rotation arrays are shared with the original, so editing
        /// them changes both links.
        /// </summary>
        public object Clone()
        {
            // The guid and name strings are immutable, so only the shared arrays tie the clone to
            // the original.
            return new Link()
            {
                from = this.from,
                fromName = this.fromName,
                fromPosition = this.fromPosition,
                fromViewPosition = this.fromViewPosition,
                fromViewRotate = this.fromViewRotate,
                to = this.to,
                toName = this.toName,
                toPosition = this.toPosition,
                toViewPosition = this.toViewPosition,
                toViewRotate = this.toViewRotate
            };
        }
    }

}
