using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using QuaviZo.sources;

namespace QuaviZo
{
    /// <summary>
    /// The booking configuration in the database: the sources (table bookingElt), their buildings (Site), rooms (Room),
    /// floors (Floors), sensors (capteurs) and the resources of a room (ressourcesTVT, ownerType 1) or of a building
    /// (ownerType 2). A building's settings that have no column are packed in its Param1. Values go as SQL parameters.
    /// </summary>
    public partial class App
    {
        /// <summary>The sources of the company level (all when it is not a number), only the source numConfig when it is not 0; null when the database cannot be read. Their buildings are read later (getBatimentSQL).</summary>
        public List<TELREVEXBookingElt> getTELREVEXRoomBookingElts(string companiesLevel, int numConfig)
        {
            int company = bookingCompany(companiesLevel);
            return readBookingSQL("SELECT *, compteur AS idBElt FROM bookingElt WHERE (@num=0 OR compteur=@num) AND (@company=0 OR company_ID=@company) ORDER BY compteur;", r =>
            {
                TELREVEXBookingElt e = BraraLinLocalDatabase.readRowSQL<TELREVEXBookingElt>(r);
                e.Name = r["filename"] as string ?? "";
                e.Param1 = r["Param1"] as string ?? "";
                return e;
            }, "@num", numConfig, "@company", company);
        }

        /// <summary>Writes the source (a new one gets its id) and, when they were read, its buildings and what they hold.</summary>
        public void TELREVEXBookingUpdate(ref TELREVEXBookingElt e, string companiesLevel)
        {
            e.faitArgument();
            e.idBElt = saveBookingRowSQL("bookingElt", e.idBElt, "company_ID", bookingCompany(companiesLevel), "filename", e.Name, "mode", e.mode, "url", e.url,
                "user", e.user, "password", e.password, "nbreJours", e.nbreJours, "nbreJours1", e.nbreJours1, "Flags1", e.Flags1, "Flags2", e.Flags2,
                "Param1", e.Param1, "Param2", e.Param2, "Param6", e.Param6);
            if (e.idBElt == 0) return;
            if (e.loaded && e.Batiments != null)
                foreach (Batiment b in e.Batiments) saveBatimentSQL(b, e.idBElt);
            e.modifs = false;
        }

        /// <summary>Deletes the source with its buildings, rooms, floors, sensors and resources.</summary>
        public void TELREVEXBookingDelete(int idBElt)
        {
            const string sites = "(SELECT compteur FROM Site WHERE bookingElt=@id)";
            execSQL("DELETE FROM ressourcesTVT WHERE (ownerType=1 AND ownerId IN (SELECT compteur FROM Room WHERE site IN " + sites + ")) OR (ownerType=2 AND ownerId IN " + sites + ");", "@id", idBElt);
            execSQL("DELETE FROM Room WHERE site IN " + sites + ";", "@id", idBElt);
            execSQL("DELETE FROM Floors WHERE idBat IN " + sites + ";", "@id", idBElt);
            execSQL("DELETE FROM capteurs WHERE batID IN " + sites + ";", "@id", idBElt);
            execSQL("DELETE FROM Site WHERE bookingElt=@id;", "@id", idBElt);
            execSQL("DELETE FROM bookingElt WHERE compteur=@id;", "@id", idBElt);
        }

        /// <summary>The buildings of the source id (mode 1: the building id), each with its rooms, floors, sensors and resources; null when the database cannot be read.</summary>
        public List<Batiment> getBatimentSQL(int id, int mode = 0)
        {
            List<Batiment> l = readBookingSQL("SELECT compteur, name, Param1 FROM Site WHERE " + (mode == 1 ? "compteur" : "bookingElt") + "=@id ORDER BY compteur;", r =>
            {
                string p1 = r["Param1"] as string ?? "";
                return new Batiment { id = (int)r["compteur"], name = r["name"] as string ?? "", domoticServerID = packedArguments.getInt(p1, 1),
                    heartBeatDelay = packedArguments.get(p1, 2), occupancyDelay = packedArguments.get(p1, 3) };
            }, "@id", id);
            if (l == null) return null;
            foreach (Batiment b in l)
            {
                b.Rooms = readRoomsSQL("site", b.id, true) ?? new List<Room>();
                b.Floors = readBookingSQL("SELECT *, compteur AS id FROM Floors WHERE idBat=@id ORDER BY [order];", r =>
                {
                    Floor f = BraraLinLocalDatabase.readRowSQL<Floor>(r);
                    f.name = r["name"] as string ?? "";
                    return f;
                }, "@id", b.id) ?? new List<Floor>();
                b.capteurs = getCapteursSQL(b.id) ?? new List<capteur>();
                b.ressources = readRessourcesSQL(b.id, 2) ?? new List<ressource>();
            }
            return l;
        }

        /// <summary>The room id (mode 1: with its resources); null when the database cannot be read.</summary>
        public List<Room> getRoomSQL(int id, int mode = 0)
        {
            return readRoomsSQL("compteur", id, mode == 1);
        }

        /// <summary>The sensors of the building batId, with the names of their room and IPX800; null when the database cannot be read.</summary>
        public List<capteur> getCapteursSQL(int batId)
        {
            return readBookingSQL("SELECT c.*, c.compteur AS id, r.name AS roomName, i.name AS IPXName FROM capteurs c LEFT JOIN Room r ON r.compteur=c.roomID LEFT JOIN IPX800 i ON i.compteur=c.ipx800ID WHERE c.batID=@id ORDER BY c.compteur;",
                BraraLinLocalDatabase.readRowSQL<capteur>, "@id", batId);
        }

        private static int bookingCompany(string companiesLevel)
        {
            return int.TryParse(companiesLevel, out int c) ? c : 0;
        }

        private List<Room> readRoomsSQL(string column, int id, bool withRessources)
        {
            List<Room> l = readBookingSQL("SELECT *, compteur AS id FROM Room WHERE " + column + "=@id ORDER BY [order], compteur;", BraraLinLocalDatabase.readRowSQL<Room>, "@id", id);
            if (l != null)
                foreach (Room r in l)
                {
                    r.metArgument();
                    if (withRessources) r.ressources = readRessourcesSQL(r.id, 1) ?? new List<ressource>();
                }
            return l;
        }

        private List<ressource> readRessourcesSQL(int ownerId, int ownerType)
        {
            return readBookingSQL("SELECT compteur, Type, Name, Param1, Param2 FROM ressourcesTVT WHERE ownerId=@id AND ownerType=@type ORDER BY compteur;", r => new ressource
            {
                id = (int)r["compteur"], Type = r["Type"] as int? ?? 0, Name = r["Name"] as string ?? "", Param1 = r["Param1"] as string ?? "", Param2 = r["Param2"] as string ?? ""
            }, "@id", ownerId, "@type", ownerType);
        }

        /// <summary>Writes the building (new or changed), then its deletions, rooms, floors, sensors and resources.</summary>
        private void saveBatimentSQL(Batiment b, int idBElt)
        {
            if (b.id == 0 || b.modifs)
            {
                string p1 = packedArguments.add(packedArguments.add(packedArguments.add("", 1, b.domoticServerID), 2, b.heartBeatDelay), 3, b.occupancyDelay);
                b.id = saveBookingRowSQL("Site", b.id, "bookingElt", idBElt, "name", b.name, "Param1", p1);
                if (b.id == 0) return;
                b.modifs = false;
            }
            foreach (int id in b.deletedRooms) execSQL("DELETE FROM ressourcesTVT WHERE ownerType=1 AND ownerId=@id; DELETE FROM Room WHERE compteur=@id;", "@id", id);
            foreach (int id in b.deletedFloors) execSQL("DELETE FROM Floors WHERE compteur=@id;", "@id", id);
            foreach (int id in b.deletedCapteurs) execSQL("DELETE FROM capteurs WHERE compteur=@id;", "@id", id);
            foreach (int id in b.deletedRessources) execSQL("DELETE FROM ressourcesTVT WHERE compteur=@id;", "@id", id);
            b.deletedRooms.Clear(); b.deletedFloors.Clear(); b.deletedCapteurs.Clear(); b.deletedRessources.Clear();
            foreach (Room r in b.Rooms ?? new List<Room>())
            {
                if (r.id == 0 || r.modifs)
                {
                    r.faitArgument();
                    r.id = saveBookingRowSQL("Room", r.id, "site", b.id, "name", r.name, "calendarName", r.calendarName, "calendarID", r.calendarId, "signageName", r.signageName,
                        "user", r.user, "password", r.password, "type", r.type, "capacity", r.capacity, "Flags1", r.Flags1, "Flags2", r.Flags2,
                        "Param1", r.Param1, "Param2", r.Param2, "Param3", r.Param3);
                    r.site = b.id;
                    r.modifs = false;
                }
                saveRessourcesSQL(r.ressources, r.id, 1);
            }
            foreach (Floor f in (b.Floors ?? new List<Floor>()).Where(x => x.id == 0 || x.modifs))
            {
                f.id = saveBookingRowSQL("Floors", f.id, "idBat", b.id, "name", f.name, "description", f.description, "order", f.order, "planName", f.planName, "planID", f.planID,
                    "planName2", f.planName2, "planID2", f.planID2, "planMask", f.planMask, "planID3", f.planID3);
                f.idBat = b.id;
                f.modifs = false;
            }
            foreach (capteur c in (b.capteurs ?? new List<capteur>()).Where(x => x.id == 0 || x.modifs))
            {
                c.id = saveBookingRowSQL("capteurs", c.id, "batID", b.id, "IEEE", c.IEEE, "name", c.name, "roomID", c.roomID, "flags", c.Flags, "ctype", c.ctype,
                    "ipx800ID", c.ipx800ID, "ipx800Port", c.ipx800Port);
                c.modifs = false;
            }
            saveRessourcesSQL(b.ressources, b.id, 2);
        }

        private void saveRessourcesSQL(List<ressource> l, int ownerId, int ownerType)
        {
            if (l == null || ownerId == 0) return;
            foreach (ressource x in l.Where(x => x.id == 0 || x.modifs))
            {
                x.id = saveBookingRowSQL("ressourcesTVT", x.id, "ownerId", ownerId, "ownerType", ownerType, "Type", x.Type, "Name", x.Name, "Param1", x.Param1, "Param2", x.Param2);
                x.modifs = false;
            }
        }

        /// <summary>Inserts the row (id 0) or updates row id of table with the columns and values given in pairs; the row's id, 0 when the insert fails.</summary>
        private int saveBookingRowSQL(string table, int id, params object[] columns)
        {
            List<object> p = new List<object>();
            List<string> names = new List<string>();
            for (int i = 0; i + 1 < columns.Length; i += 2)
            {
                names.Add((string)columns[i]);
                p.Add("@" + columns[i]);
                p.Add(columns[i + 1]);
            }
            if (id == 0)
                return scalarSQL("INSERT INTO " + table + " (" + string.Join(",", names.Select(n => "[" + n + "]")) + ") OUTPUT INSERTED.compteur VALUES ("
                    + string.Join(",", names.Select(n => "@" + n)) + ");", p.ToArray());
            p.Add("@compteur");
            p.Add(id);
            execSQL("UPDATE " + table + " SET " + string.Join(",", names.Select(n => "[" + n + "]=@" + n)) + " WHERE compteur=@compteur;", p.ToArray());
            return id;
        }

        /// <summary>Every row of the query made into a T by row; null when the query fails.</summary>
        private List<T> readBookingSQL<T>(string sql, Func<IDataRecord, T> row, params object[] p)
        {
            if (TVT.tvtEVW == null) return null;
            try
            {
                List<T> l = new List<T>();
                using (SqlConnection c = new SqlConnection(TVT.tvtEVW.myConnectionString))
                using (SqlCommand cmd = commande(c, sql, p))
                {
                    c.Open();
                    using (SqlDataReader r = cmd.ExecuteReader())
                        while (r.Read()) l.Add(row(r));
                }
                return l;
            }
            catch (Exception e)
            {
                TVT.AjouteDebug("readBookingSQL error: " + e.Message);
                return null;
            }
        }
    }
}
