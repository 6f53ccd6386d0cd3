/*
 * Serializable relation records, registered as known types on IProfileLookup. Relations holds a
 * list of Relation entries, and each entry can carry a Deregistration.
 */
using System.Collections.Generic;

namespace PortalShell.Common.QID
{
    [System.SerializableAttribute()]
    public class Relations
    {
        /// <summary>
        /// The list starts empty so entries can be added without a null check.
        /// </summary>
        public Relations() {
            Relationer = new List<Relation>();
        }

        public List<Relation> Relationer { get; set; }
    }

    [System.SerializableAttribute()]
    public class Relation
    {
        public string PersonNr { get; set; }
        public string Relationstyp { get; set; }
        /// <summary>
        /// This date is nullable, unlike the date on Deregistration.
        /// </summary>
        public System.Nullable<System.DateTime> RelationFromdatum { get; set; }
        public Deregistration Avregistrering{ get; set;}
    }

    [System.SerializableAttribute()]
    public class Deregistration
    {
        public string AvregistreringsorsakKod { get; set; }
        public System.DateTime Avregistreringsdatum { get; set; }
    }
}
