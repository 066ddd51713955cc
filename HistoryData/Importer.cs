/*
 * Importer is the abstract base for loading dated items from one source (a file or a group of
 * files). A subclass's import calls addItem for each parsed item. Assigning AllItems instead
 * rebuilds everything through rebuildLists, which calls resetLists(false), then
 * checkCalenderDates, then revalidates each item. Every importer shares the global creation and
 * return offsets in Config: the first source with a year sets them and later sources are checked
 * against them. A member of a group sends its valid items and log lines to its GroupImporter. Call
 * beforeImport before loading and afterImport after it, which reports completion through
 * DataManager.fireImportDone.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using HistoryUtils;

namespace HistoryData
{
    /// <summary>
    /// Holds every parsed item in AllItems and only the valid, non-duplicate ones in Items. When
    /// part of a group, it forwards its items and log lines to GroupImporter.
    /// </summary>
    public abstract class Importer
    {
        public ItemMetaInformation Information { get; protected set; }
        public ItemCollection Items { get; protected set; }
        /// <summary>
        /// Maps each valid item's key to the first item seen with that key, and is used only to
        /// find duplicates. resetLists replaces it with an empty dictionary, so it always matches
        /// the current Items.
        /// </summary>
        private IDictionary<String, Item> key2Item = new Dictionary<String, Item>();
        /// <summary>
        /// resetLists and resetImportLog replace this with a new builder rather than clearing it. A
        /// member importer never writes here, because logImport sends its lines to the group's
        /// builder.
        /// </summary>
        StringBuilder importLog = new StringBuilder();
        private IList<Item> allItems;
        public IList<Item> AllItems
        {
            get
            {
                return allItems;
            }
            // Assigning a list resets Items, the duplicate keys and the log, then runs validation
            // again.
            set
            {
                allItems = value;
                rebuildLists();
            }
        }
        public Importer()
            : base()
        {
            Information = new ItemMetaInformation();
            Items = new ItemCollection();
            // Information must already exist here because the setter runs rebuildLists, which
            // reads Information in checkCalenderDates and logImport. GroupImporter is still null
            // at this point, so the rebuild also clears the global Config offsets.
            AllItems = new List<Item>();
            // Calls the abstract Resource before the subclass constructor has run, so a subclass
            // must not rely on its own fields there.
            Information.Resource = Resource;
            IsNew = false;
            ListModification = false;
            // These two lines overwrite the result of the checkCalenderDates call that the rebuild
            // just made, so a new importer always starts as OK with an empty mismatch text.
            CalanderDatesMissMatchInfo = "";
            CalenderDatesOK = true;
            IsReadOnly = false;
        }
        public abstract void import();
        public virtual String WorkingDirectory
        {
            get
            {
                return null;
            }
        }
        public virtual void save()
        {
            throw new NotSupportedException();
        }
        public delegate void ImporterEvent(Object imp);
        public delegate void logHandler(string message);
        public abstract String Type { get; }
        public abstract String Resource { get; }

        /// <summary>
        /// isModified returns true whenever this is set, whatever the item flags say. In this class
        /// only the constructor sets it back to false.
        /// </summary>
        public bool ListModification { get; set; }
        /// <summary>
        /// Checks in order and stops at the first hit: the list flag, then the metadata, then each
        /// item. The items come from AllItems, so an invalid or duplicate item that was changed
        /// also counts.
        /// </summary>
        public virtual Boolean isModified()
        {
            if (ListModification)
            {
                return true;
            }
            if (Information.Modified)
            {
                return true;
            }
            foreach (Item item in AllItems)
            {
                if (item.Modified)
                {
                    return true;
                }
            }
            return false;
        }
        public Boolean IsNew { get; set; }

        public abstract IList<Importer> FileImporters { get; }
        public abstract void reload();

        public virtual Boolean IsGroupImporter
        {
            get
            {
                return false;
            }
        }
        /// <summary>
        /// When this is set, addItem forwards valid items to the group, logImport writes into the
        /// group's log, and the calendar hint and offset clearing are left to the group.
        /// </summary>
        internal Importer GroupImporter { get; set; }
        /// <summary>
        /// Only a standalone or group importer logs the source kind and clears the shared calendar
        /// offsets. Member importers leave them alone, so the offset from the first file stays the
        /// reference for all later ones.
        /// </summary>
        public virtual void beforeImport()
        {
            // True for a standalone importer (no group) and for the group itself. It is false only
            // for a member, which has a GroupImporter but is not one.
            if (GroupImporter == null || IsGroupImporter)
            {
                if (Config.PathIsOnCDROM(Resource))
                {
                    logImport(Config.Instance.Translator.translate("ImportFromCDROM", "Daten von CDROM geladen."));
                }
                else if (Config.PathIsOnRemoveableDevice(Resource))
                {
                    logImport(Config.Instance.Translator.translate("ImportFromRemoveableDrive", "Daten von Wechselträgerlaufwerk geladen."));
                }
                else
                {
                    logImport(Config.Instance.Translator.translate("ImportFromInternalDrive", "Daten von internem Laufwerk geladen."));
                }
                // Clearing both offsets makes the next checkCalenderDates take this source's years
                // as the new reference.
                Config.Instance.setOffsetCreationData(null, null);
                Config.Instance.setOffsetSecondComingData(null, null);
            }
        }
        public virtual void afterImport()
        {
            DataManager.fireImportDone(this);
        }
        /// <summary>
        /// The first source with a value sets the global creation and return offset. Every later
        /// source is compared with it, and a difference is recorded and logged without stopping the
        /// import.
        /// </summary>
        protected virtual void checkCalenderDates()
        {
            CalenderDatesOK = true;
            CalanderDatesMissMatchInfo = "";
            try
            {
                // A null or blank year skips the creation check, so such a source neither sets the
                // reference nor is compared with it.
                if (Information.YearCreation != null && Information.YearCreation.Trim() != "")
                {
                    // The year is read as an exact date before Christ. If the constructor throws,
                    // the catch below handles it.
                    BigDateTime creationOffset = new BigDateTime(Information.YearCreation, BigDateTime.CalenderType.BeforeChrist, BigDateTime.ReliabilityCategory.Exact);
                    if (Config.Instance.OffsetCreationData == null)
                    {
                        Config.Instance.setOffsetCreationData(Information.YearCreation, ResourceForDisplayShort);
                    }
                    // The comparison uses SecondsInCalenderC, not the text, so two different year
                    // strings count as equal when they give the same seconds value.
                    if (creationOffset.SecondsInCalenderC != Config.Instance.OffsetCreation.SecondsInCalenderC)
                    {
                        CalenderDatesOK = false;
                        String msg = Config.Instance.Translator.translate("CreationCalanderDatesMissMatch", "Schöpfungsdatum unterschiedlich") + ": " + ResourceForDisplayShort + " (" + creationOffset.DisplayTextShort + ") <> " + Config.Instance.OffsetCreationSource + " (" + Config.Instance.OffsetCreation.DisplayTextShort + ")";
                        CalanderDatesMissMatchInfo = msg;
                        logImport(msg);
                    }
                }
                if (Information.YearReturn != null && Information.YearReturn.Trim() != "")
                {
                    BigDateTime returnOffset = new BigDateTime(Information.YearReturn, BigDateTime.CalenderType.AfterChrist, BigDateTime.ReliabilityCategory.Exact);
                    if (Config.Instance.OffsetSecondComingData == null)
                    {
                        Config.Instance.setOffsetSecondComingData(Information.YearReturn, ResourceForDisplayShort);
                    }
                    if (returnOffset.SecondsInCalenderC != Config.Instance.OffsetSecondComing.SecondsInCalenderC)
                    {
                        CalenderDatesOK = false;
                        // A separator is added only when a creation mismatch has already written
                        // text, so the info ends up with one message per line.
                        if (CalanderDatesMissMatchInfo != "")
                        {
                            CalanderDatesMissMatchInfo = CalanderDatesMissMatchInfo + "\r\n";
                        }
                        String msg = Config.Instance.Translator.translate("ReturnCalanderDatesMissMatch", "Datum der Wiederkunft unterschiedlich") + ": " + ResourceForDisplayShort + " (" + returnOffset.DisplayTextShort + ") <> " + Config.Instance.OffsetSecondComingSource + " (" + Config.Instance.OffsetSecondComing.DisplayTextShort + ")";
                        CalanderDatesMissMatchInfo = CalanderDatesMissMatchInfo + msg;
                        logImport(msg);
                    }
                }
                // The settings hint is added only by a standalone importer, not once per group
                // member.
                if (!CalenderDatesOK && GroupImporter == null)
                {
                    String msg = Config.Instance.Translator.translate("CalanderDatesMissMatchHint", "Passen Sie ggf. die Einstellungen in den Optionen oder den Datenfiles an.");
                    CalanderDatesMissMatchInfo = CalanderDatesMissMatchInfo + "\r\n" + msg;
                    logImport(msg);
                }
            }
            catch
            {
                // Any exception while parsing or comparing lands here. It replaces whatever
                // mismatch text was built so far with a generic message, and nothing is written to
                // the import log.
                CalenderDatesOK = false;
                CalanderDatesMissMatchInfo = Config.Instance.Translator.translate("UnknownError", "Unbekannter Fehler");
            }
        }

        public Boolean CalenderDatesOK { get; protected set; }
        public String CalanderDatesMissMatchInfo { get; protected set; }

        public virtual bool IsReadOnly { get; protected set; }

        public virtual void setResource(String resource)
        {
            throw new NotSupportedException();
        }

        public virtual Boolean ResourceIsFile
        {
            get { return false; }
        }
        public virtual String ResourceForDisplayLong
        {
            get
            {
                return Resource;
            }
        }
        public virtual String ResourceForDisplayShort
        {
            get
            {
                return Resource;
            }
        }
        /// <summary>
        /// The first item with a key is kept and later ones are only logged. Duplicates still go on
        /// to GroupImporter and to AllItems. Empty invalid lines are dropped without a log entry
        /// but are also kept in AllItems.
        /// </summary>
        public void addItem(Item i)
        {
            // Only valid items can enter Items. A valid item with a key already in key2Item is
            // logged as a duplicate instead.
            if (i.isOk())
            {
                if (!key2Item.ContainsKey(makeKey(i)))
                {
                    key2Item.Add(makeKey(i), i);
                    Items.Add(i);
                }
                else
                {
                    logImport(Config.Instance.Translator.translate("DuplicateEntry", "doppelter Eintrag") + ": " +
                              Config.Instance.Translator.translate("Name") + ": " + i.Name +
                              ", " + Config.Instance.Translator.translate("Start") + ": " + i.Start +
                              ", " + Config.Instance.Translator.translate("End", "Ende") + ": " + i.End
                             );
                }
                // Forwarding happens even for a local duplicate. The group's own addItem then
                // checks keys across all members, so a key that appears in two files is kept once
                // in the group.
                if (GroupImporter != null)
                {
                    GroupImporter.addItem(i);
                }
            }
            else if (!i.isEmpty())
            {
                logImport(Config.Instance.Translator.translate("LineSkipped", "Zeile verworfen") + ": " +
                          Config.Instance.Translator.translate("Name") + ": " + i.Name +
                          ", " + Config.Instance.Translator.translate("Start") + ": " + i.Start +
                          ", " + Config.Instance.Translator.translate("End", "Ende") + ": " + i.End +
                          " --- " + i.reasonForNotOk()
                         );
            }
            // Adding through the getter changes the existing list and does not trigger a rebuild;
            // only assigning AllItems does that.
            AllItems.Add(i);
        }

        /// <summary>
        /// Rebuilds Items from AllItems without clearing AllItems. This must run after resetLists
        /// so that key2Item starts empty; otherwise every item would count as a duplicate.
        /// </summary>
        public virtual void rebuildLists()
        {
            // For a standalone or group importer this also clears the global offsets. That lets
            // the following checkCalenderDates set the reference from this source.
            resetLists(false);
            // Runs before the loop, so any calendar mismatch lines appear in the fresh log ahead
            // of the item messages.
            checkCalenderDates();
            foreach (Item i in AllItems)
            {
                if (i.isOk())
                {
                    if (!key2Item.ContainsKey(makeKey(i)))
                    {
                        key2Item.Add(makeKey(i), i);
                        Items.Add(i);
                    }
                    else
                    {
                        logImport(Config.Instance.Translator.translate("DuplicateEntry", "doppelter Eintrag") + ": " +
                              Config.Instance.Translator.translate("Name") + ": " + i.Name +
                              ", " + Config.Instance.Translator.translate("Start") + ": " + i.Start +
                              ", " + Config.Instance.Translator.translate("End", "Ende") + ": " + i.End
                             );
                    }
                    // A member forwards each valid item to the group again during a rebuild,
                    // exactly as addItem does.
                    if (GroupImporter != null)
                    {
                        GroupImporter.addItem(i);
                    }
                }
                else if (!i.isEmpty())
                {
                    logImport(Config.Instance.Translator.translate("LineSkipped", "Zeile verworfen") + ": " +
                              Config.Instance.Translator.translate("Name") + ": " + i.Name +
                              ", " + Config.Instance.Translator.translate("Start") + ": " + i.Start +
                              ", " + Config.Instance.Translator.translate("End", "Ende") + ": " + i.End +
                              " --- " + i.reasonForNotOk()
                             );
                }
            }
            if (Resource != null)
            {
                // The count is AllItems, which includes invalid, empty and duplicate entries. For
                // example, 10 lines with 2 duplicates and 1 invalid line log 10, while Items holds
                // 7.
                logImport(Config.Instance.Translator.translate("ReadSuccess", "erfolgreich gelesen") + " " + AllItems.Count);
            }
        }
        /// <summary>
        /// With resetall false, AllItems and the Modified flag survive, which rebuildLists relies
        /// on.
        /// </summary>
        public virtual void resetLists(bool resetall = true)
        {
            // New instances are created instead of clearing the old ones, so a caller that still
            // holds the previous Items keeps its old contents.
            Items = new ItemCollection();
            key2Item = new Dictionary<String, Item>();
            importLog = new StringBuilder();
            if (resetall)
            {
                // The metadata Modified flag and the item list are cleared only on a full reset.
                Information.Modified = false;
                allItems = new List<Item>();
            }
            // Same condition as in beforeImport: a member never clears the shared offsets.
            if (GroupImporter == null || IsGroupImporter)
            {
                Config.Instance.setOffsetCreationData(null, null);
                Config.Instance.setOffsetSecondComingData(null, null);
            }
        }

        /// <summary>
        /// Member importers write into the group's log, so their own ImportLog stays empty.
        /// </summary>
        protected void logImport(String message)
        {
            // Each line is prefixed with the short resource name, and with the version in brackets
            // when there is one, followed by " ::: ".
            if (Information.Version != null)
            {
                message = ResourceForDisplayShort + " (" + Information.Version + ") ::: " + message;
            }
            else
            {
                message = ResourceForDisplayShort + " ::: " + message;
            }
            if (GroupImporter != null)
            {
                // Appends straight into the group's builder instead of calling the group's
                // logImport. The line therefore keeps this member's prefix and is not prefixed a
                // second time.
                GroupImporter.importLog.AppendLine(message);
            }
            else
            {
                importLog.AppendLine(message);
            }
        }
        public void resetImportLog()
        {
            if (GroupImporter != null)
            {
                // For a member this clears the shared group log, because that is where its lines
                // went.
                GroupImporter.resetImportLog();
            }
            else
            {
                importLog = new StringBuilder();
            }
        }
        public String ImportLog
        {
            get { return importLog.ToString(); }
        }
        protected virtual Boolean Contains(Item i)
        {
            return false;
        }
        private String makeKey(Item i)
        {
            // Duplicate detection depends only on Item.Key, so two items count as duplicates
            // exactly when their Key strings are equal.
            return i.Key;
        }
        public virtual void close()
        {
            fireClosed();
        }
        public abstract Boolean CanImport { get; }
        public event ImporterEvent Closed;
        internal void fireClosed()
        {
            // Handlers run synchronously on the calling thread, with this importer as the
            // argument. With no subscribers nothing happens.
            if (Closed != null)
            {
                Closed(this);
            }
        }
    }
}
