/*
 * Serializable label entry with a rising flag and optional subtype; the full constructor keeps the
 * default empty SubType when none is passed.
 */
using System;
using UnityEngine;

namespace BelneTec
{
    [Serializable]
    public class Content
    {
        public string Label = "";
        public bool Rising = false;
        public bool isSubType;
        public SubType SubType = new SubType();

        public Content() { }

        public Content(string label, bool rising = false, bool issutype = false, SubType subtype = null)
        {
            Label = label;
            Rising = rising;
            this.isSubType = issutype;
            if (subtype != null)
                this.SubType = subtype;
        }
    }
}
