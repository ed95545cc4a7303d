/*
 * Represents an order group keyed by its name together with its broker. It also carries two flags,
 * Canceling and Canceled, that only callers set; nothing in the class changes them. Equality and
 * hashing ignore both flags.
 */
using System;
using CyleNia.TIProGUI;

namespace EvvoTia
{
    public class OcaGroup
    {
        private string _name = "";
        private IBroker _broker;
        /// <summary>
        /// Neither flag takes part in Equals or GetHashCode, so they can change while the group
        /// sits in a hash set or dictionary.
        /// </summary>
        private bool _canceling;
        private bool _canceled;

        public OcaGroup(string name)
        {
            _name = name;
        }

        /// <summary>
        /// Two groups are equal when their names match by ordinal comparison and both hold the same
        /// broker reference, since == on an interface type compares references.
        /// </summary>
        public override bool Equals(Object obj)
        {
            if (obj == null)
            {
                return false;
            }
            OcaGroup ocaGroup = obj as OcaGroup;
            if (ocaGroup == null)
            {
                return false;
            }
            return this.Name == ocaGroup.Name && this.Broker == ocaGroup.Broker;
        }

        public bool Equals(OcaGroup c)
        {
            if (c == null)
            {
                return false;
            }
            return this.Name == c.Name && this.Broker == c.Broker;
        }

        /// <summary>
        /// Hashes the name only. Groups that are equal share a name and so a hash; groups with one
        /// name but different brokers just collide.
        /// </summary>
        public override int GetHashCode()
        {
            return Name.GetHashCode();
        }

        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                _name = value;
            }
        }

        public IBroker Broker
        {
            get
            {
                return _broker;
            }
            set
            {
                _broker = value;
            }
        }

        public bool Canceling
        {
            get
            {
                return _canceling;
            }
            set
            {
                _canceling = value;
            }
        }

        public bool Canceled
        {
            get
            {
                return _canceled;
            }
            set
            {
                _canceled = value;
            }
        }

        public override string ToString()
        {
            return _name;
        }
    }
}
