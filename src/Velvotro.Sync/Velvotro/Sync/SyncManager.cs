/*
 * Brings a local icon database up to the newest revision published remotely. Run fetches the
 * remote description and compares its last revision with the locally stored one. It then downloads
 * and applies each missing revision in ascending order, recording each revision ID after applying
 * it and saving the icons index at the end. Each revision is a list of create, update and delete
 * changes, and updates carry path-based operations that edit single icon fields. The static
 * IsRunning flag and CompletionSource are shared by all instances: clearing the flag stops the
 * work between changes, and the completion source reports the outcome to awaiting code.
 */
using System;
using System.Linq;
using Velvotro.Core.Extensions;
using Velvotro.Icons.Common.Enums;
using Velvotro.Icons.Common.Model;
using Velvotro.Repository;
using Lunacy.Logging;
using Newtonsoft.Json;
using System.Threading.Tasks;
using Velvotro.Core;
using System.Text.RegularExpressions;

namespace Velvotro.Sync
{
    public class SyncManager : IDisposable
    {
        private readonly SyncLocalStorage _localStorage;
        private readonly SyncRemoteStorage _remoteStorage;

        /// <summary>
        /// Both revisions are set by IsNeedToUpdate, which must run before UpdateLocalDatabase;
        /// their difference gives the range of revisions to apply.
        /// </summary>
        private int _localRevision;
        private int _remoteRevision;
        /// <summary>
        /// Remote description from the last IsNeedToUpdate call; OnGetRevision looks up each
        /// revision's download URL in its Revisions list.
        /// </summary>
        private DatabaseInfo_v2 _databaseInfo;

        /// <summary>
        /// Replaced with a fresh source at the start of each update in OnRun. It is completed with
        /// true on finish or stop and false on failure; TrySetResult keeps a second completion from
        /// throwing.
        /// </summary>
        public static TaskCompletionSource<bool> CompletionSource { get; private set; } = new TaskCompletionSource<bool>();
        /// <summary>
        /// Static, so one flag covers every instance; the revision and change loops check it and
        /// stop early once it is false.
        /// </summary>
        public static bool IsRunning { get; set; }

        /// <summary>
        /// Lazy match from "&lt;!" to the next "&gt;", so each declaration such as a DOCTYPE is
        /// removed on its own rather than everything up to the last "&gt;".
        /// </summary>
        public static Regex DocTypeRegex = new Regex("<!.+?>", RegexOptions.Compiled);
        /// <summary>
        /// Matches processing instructions such as the XML declaration "&lt;?xml ...?&gt;".
        /// </summary>
        public static Regex XmlTagRegex = new Regex("<\\?.+?>", RegexOptions.Compiled);
        /// <summary>
        /// Removes a title element together with its text; .+? needs at least one character and
        /// stops at the first closing tag.
        /// </summary>
        public static Regex TitleTagRegex = new Regex("<title>.+?<\\/title>", RegexOptions.Compiled);
        /// <summary>
        /// repo may be null; it is only passed on to SyncLocalStorage.
        /// </summary>
        public SyncManager(NewIconsRepository repo = null)
        {
            _localStorage = new SyncLocalStorage(repo);
            _remoteStorage = new SyncRemoteStorage();
        }

        /// <summary>
        /// Returns true at most once per 18-hour window. With LastLaunch 10 hours ago it returns
        /// false; with 20 hours ago it stamps the current UTC time and returns true. Defaults leave
        /// LastLaunch at DateTime.MinValue, so the first check passes.
        /// </summary>
        public static bool IsRun()
        {
            SyncSettings settings = Velvotro.Core.SettingsBase.Load<SyncSettings>();
            double hoursDelta = 18;

            if ((DateTime.UtcNow - settings.LastLaunch).TotalHours < hoursDelta)
                return false;

            settings.LastLaunch = DateTime.UtcNow;
            return true;
        }

        /// <summary>
        /// Every exception from the update is logged here and not rethrown, so the returned task
        /// completes normally even when the sync fails.
        /// </summary>
        public async Task Run()
        {
            try
            {
                Logger.Log("Start of database sync", LogStatus.Info, "Sync");
                await OnRun();
                Logger.Log("Database was successfully synced", LogStatus.Success, "Sync");
            }
            catch (Exception ex)
            {
                Logger.Log("Failure to sync database", LogStatus.Fail, "Sync");
                Logger.Log(ex, "Sync");
            }
        }
        private async Task OnRun()
        {
            // When IsNeedToUpdate throws, for example because the description download failed, the
            // flag and completion source are left untouched.
            if (IsNeedToUpdate())
            {
                IsRunning = true;
                // A new source per run ensures awaiting code sees this run's result and not an
                // earlier one.
                CompletionSource = new TaskCompletionSource<bool>();
                try
                {
                    await UpdateLocalDatabase();
                }
                catch
                {
                    // On failure the flag is cleared and waiters get false before the exception
                    // continues to Run.
                    IsRunning = false;
                    CompletionSource?.TrySetResult(false);
                    throw;
                }
                // A false flag here means the work was stopped, so the index save is skipped. If
                // OnApplyRevision noticed the stop, it has already saved the index and completed
                // the source, and the TrySetResult below has no effect.
                if (IsRunning) {
                    _localStorage.SaveIconsIndex();
                }
                IsRunning = false;
                CompletionSource?.TrySetResult(true);
            }
        }


        /// <summary>
        /// Downloads the remote description and reads the local revision, storing both for the
        /// update steps. It returns true only when local is strictly behind, so a local revision
        /// ahead of remote counts as current. Exceptions from either source propagate.
        /// </summary>
        public bool IsNeedToUpdate()
        {
            Logger.Log("Receiving a database description", LogStatus.Info, "Sync");
            _databaseInfo = _remoteStorage.GetDescription();
            _remoteRevision = _databaseInfo.LastRevision;
            Logger.Log("Database description was successfully received", LogStatus.Success, "Sync");
            
            Logger.Log("Last revision on remote: " + _databaseInfo.LastRevision, LogStatus.None, "Sync");

            _localRevision = _localStorage.GetRevision();
            Logger.Log("Last revision on local: " + _localRevision, LogStatus.None, "Sync");

            if (_localRevision < _remoteRevision)
            {
                Logger.Log("Need to update local database", LogStatus.Info, "Sync");
                return true;
            }

            Logger.Log("Not necessary to update", LogStatus.Success, "Sync");
            return false;
        }


        /// <summary>
        /// Logs and rethrows, so a failed revision ends the whole update; revisions handled before
        /// it have already had SaveMeta called.
        /// </summary>
        private async Task UpdateLocalDatabase()
        {
            try
            {
                Logger.Log($"Need to update {_remoteRevision - _localRevision} revisions", LogStatus.Info, "Sync");
                await OnUpdateLocalDatabase();
                Logger.Log("Local database was successfully updated", LogStatus.Success, "Sync");
            }
            catch (Exception ex)
            {
                Logger.Log("Failure to update local database", LogStatus.Fail, "Sync");
                Logger.Log(ex, "Sync");
                throw;
            }
        }
        private async Task OnUpdateLocalDatabase()
        {
            // Example: local 3 and remote 6 give delta 3 and revisions 4, 5, 6 in that order.
            int delta = _remoteRevision - _localRevision;

            if (delta == 0)
                return;

            int[] revisionIDs = Enumerable.Range(_localRevision + 1, delta).ToArray();
            foreach (int revisionID in revisionIDs)
            {
                await SetupRevision(revisionID);
                // Stops before the next revision once the flag has been cleared.
                if (!IsRunning) return;
            }
        }


        private async Task SetupRevision(int revisionID)
        {
            try
            {
                Logger.Log("Setup revision " + revisionID);
                await OnSetupRevision(revisionID);
                Logger.Log($"Revision {revisionID} was successfully setup", LogStatus.Success, "Sync");
            }
            catch (Exception ex)
            {
                Logger.Log("Failure to setup revision " + revisionID, LogStatus.Fail, "Sync");
                Logger.Log(ex, "Sync");
                throw;
            }
        }
        /// <summary>
        /// Download, apply, then record. The revision ID is saved only after its changes were
        /// applied and only when the run was not stopped, so a stopped revision is not recorded.
        /// </summary>
        private async Task OnSetupRevision(int revisionID)
        {
            DatabaseRevision_v2 revision = GetRevision(revisionID);
            await ApplyRevision(revision);

            if (!IsRunning)
                return;

            SaveMeta(revision);
        }




        /// <summary>
        /// Failures are logged but not rethrown, so the update moves on to the next revision even
        /// when recording this one fails.
        /// </summary>
        private void SaveMeta(DatabaseRevision_v2 revision)
        {
            try
            {
                Logger.Log("Saving meta information", LogStatus.Info, "Sync");
                OnSaveMeta(revision);
            }
            catch (Exception ex)
            {
                Logger.Log("Failure to save meta information", LogStatus.Fail, "Sync");
                Logger.Log(ex, "Sync");
            }
        }
        private void OnSaveMeta(DatabaseRevision_v2 revision)
        {
            _localStorage.SaveMetaInfo(revision.ID);
        }


        private DatabaseRevision_v2 GetRevision(int revisionID)
        {
            try
            {
                DatabaseRevision_v2 databaseRevision = OnGetRevision(revisionID);
                Logger.Log($"Revision {revisionID} downloaded", LogStatus.Success, "Sync");
                return databaseRevision;
            }
            catch (Exception ex)
            {
                Logger.Log($"Failure to download revision {revisionID}", LogStatus.Fail, "Sync");
                Logger.Log(ex, "Sync");
                throw;
            }
        }
        /// <summary>
        /// Single throws when the description lists no revision, or more than one, with this ID,
        /// and that exception ends the update. The ID from the description overwrites whatever the
        /// downloaded payload carries.
        /// </summary>
        private DatabaseRevision_v2 OnGetRevision(int revisionID)
        {
            DatabaseInfo_v2.RevisionInfo revisionInfo = _databaseInfo.Revisions.Single(r => r.ID == revisionID);
            DatabaseRevision_v2 revision = _remoteStorage.GetRevision(revisionInfo.Url);
            revision.ID = revisionID;

            return revision;
        }







        /// <summary>
        /// The error count does not fail the revision: a revision with failed changes is still
        /// recorded by SaveMeta.
        /// </summary>
        private async Task ApplyRevision(DatabaseRevision_v2 revision)
        {
            try
            {
                Logger.Log("Apply revision " + revision.ID, LogStatus.Info, "Sync");
                int errorsSum = await OnApplyRevision(revision);
                if (errorsSum == 0)
                {
                    Logger.Log($"Revision {revision.ID} was successfully applied", LogStatus.Success, "Sync");
                }
                else
                {
                    Logger.Log($@"Revision {revision.ID} was applied with {errorsSum} errors", LogStatus.Fail, "Sync");
                }
            }
            catch (Exception ex)
            {
                Logger.Log("Failure to apply revision " + revision.ID, LogStatus.Fail, "Sync");
                Logger.Log(ex, "Sync");
                throw;
            }
        }
        /// <summary>
        /// Each change failure is caught and counted, so one bad change does not stop the rest.
        /// </summary>
        private async Task<int> OnApplyRevision(DatabaseRevision_v2 revision)
        {
            int errorsSum = 0;
            int i = 0;
            foreach (DatabaseRevision_v2.Change change in revision.Changes)
            {
                try
                {
                    // When stopped mid-revision, it saves the index and gives waiters true before
                    // returning the errors so far; OnSetupRevision then skips recording the
                    // revision.
                    if (!IsRunning)
                    {
                        _localStorage.SaveIconsIndex();
                        CompletionSource?.TrySetResult(true);
                        return errorsSum;
                    }

                    ApplyChange(change);
                }
                catch
                {
                   errorsSum ++;
                }

                // Pauses 10 ms after every fifth change (i = 5, 10, 15 ...), so long revisions
                // yield periodically; ConfigureAwait(false) lets the loop resume on any thread.
                if (++i % 5 == 0)
                    await Task.Delay(10).ConfigureAwait(false);
            }

            return errorsSum;
        }




        /// <summary>
        /// Logs which action and icon failed, then rethrows so OnApplyRevision counts the error.
        /// </summary>
        private void ApplyChange(DatabaseRevision_v2.Change change)
        {
            try
            {
                OnApplyChange(change);
            }
            catch (Exception ex)
            {
                Logger.Log("Failure to apply change " + change.Action + " for icon " + change.IconID, LogStatus.Fail, "Sync");
                Logger.Log(ex, "Sync");
                throw;
            }
        }
        /// <summary>
        /// Actions are matched case-sensitively; an unknown action is only logged and does not
        /// count as an error.
        /// </summary>
        private void OnApplyChange(DatabaseRevision_v2.Change change)
        {
            switch (change.Action)
            {
                case "create":
                    ActionCreate(change);
                    break;

                case "update":
                    ActionUpdate(change);
                    break;

                case "delete":
                    ActionDelete(change);
                    break;

                default:
                    Logger.Log("Unaccounted action: " + change.Action, LogStatus.Fail, "Sync");
                    break;
            }
        }
        private void ActionDelete(DatabaseRevision_v2.Change change)
        {
            _localStorage.DeleteIcon(change.IconID);
        }

        /// <summary>
        /// Fetches the stored icon, runs each operation on it in order, and saves only when a files
        /// operation set isSvgChanged; other operations only edit the fetched object. A missing
        /// icon throws. So does data that is not a DataUpdate, since the as cast yields null. Both
        /// are counted as errors.
        /// </summary>
        private void ActionUpdate(DatabaseRevision_v2.Change change)
        {
            bool isSvgChanged = false;

            Icon icon = _localStorage.GetIcon(change.IconID);

            if (icon == null)
                throw new ArgumentException("Icon " + change.IconID + " not found");

            DatabaseRevision_v2.DataUpdate dataUpdate = change.Data as DatabaseRevision_v2.DataUpdate;
            foreach (DatabaseRevision_v2.DataUpdate.Operation operation in dataUpdate.Operations)
            {
                ExecuteOperation(icon, operation, ref isSvgChanged);
            }

            if (isSvgChanged)
            {
                _localStorage.Save(icon);
            }
        }
        /// <summary>
        /// Dispatches on the operation type; an unknown type is logged and skipped without
        /// throwing.
        /// </summary>
        private void ExecuteOperation(Icon icon, DatabaseRevision_v2.DataUpdate.Operation operation, ref bool isSvgChanged)
        {
            switch (operation.Type)
            {
                case "replace":
                    ExecuteOperationReplace(icon, operation, ref isSvgChanged);
                    break;
                case "remove":
                    ExecuteOperationRemove(icon, operation, ref isSvgChanged);
                    break;
                case "add":
                    ExecuteOperationAdd(icon, operation, ref isSvgChanged);
                    break;
                default:
                    Logger.Log("Undefined operation type " + operation.Type + " for icon " + icon.Id, LogStatus.Fail, "Sync");
                    break;
            }
        }

        /// <summary>
        /// Paths split on '/', so "/tags/3" gives the parts "", "tags", "3" and index 3.
        /// int.TryParse sets the index to 0 when the segment is not a number, so "/tags/-" still
        /// passes the index check. Only a path without a third segment keeps -1 and adds nothing.
        /// </summary>
        private void ExecuteOperationAdd(Icon icon, DatabaseRevision_v2.DataUpdate.Operation operation, ref bool isSvgChanged)
        {
            string value = operation.Value?.ToString();
            string[] operationPathParts = operation.Path.Split('/');
            // A path with no '/' falls back to "-" and reaches the default case.
            string operationPart = operationPathParts.Length > 1 ? operationPathParts[1] : "-";

            int indexInArray = -1;

            if (operationPathParts.Length > 2)
            {
                int.TryParse(operationPathParts[2], out indexInArray);
            }

            switch (operationPart)
            {
                case "files":
                case "tags":
                // A tag is appended in lower case unless the raw value is already present.
                if (operationPart == "tags")
                {
                    if (icon.Tags == null) icon.Tags = new string[] { };
                    if (indexInArray > -1 && !icon.Tags.Contains(value))
                    {
                        var tags = icon.Tags.ToList();
                        tags.Add(value?.ToLower());
                        icon.Tags = tags.ToArray();
                    }
                } else
                {
                    // Any files path marks the icon for saving, but only "/files/svg.simplified"
                    // changes a field.
                    isSvgChanged = true;
                    if (operation.Path == "/files/svg.simplified")
                    {
                        icon.SvgS = value;
                    }
                }
                    break;
                // Subcategory additions are ignored.
                case "subcategories":
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Parses the path as in ExecuteOperationAdd. "/tags/2" removes the third tag when at least
        /// three exist, and a non-numeric segment parses to 0 and removes the first. Out-of-range
        /// indexes or missing tags do nothing.
        /// </summary>
        private void ExecuteOperationRemove(Icon icon, DatabaseRevision_v2.DataUpdate.Operation operation, ref bool isSvgChanged)
        {
            string[] operationPathParts = operation.Path.Split('/');
            string operationPart = operationPathParts.Length > 1 ? operationPathParts[1] : "-";

            int indexInArray = -1;

            if (operationPathParts.Length > 2)
            {
                int.TryParse(operationPathParts[2], out indexInArray);
            }

            switch (operationPart)
            {
                case "files":
                case "tags":
                    if (operationPart == "tags") { 
                        if (icon.Tags != null && indexInArray > -1 && icon.Tags.Length > indexInArray)
                        {
                            var tags = icon.Tags.ToList();
                            tags.RemoveAt(indexInArray);
                            icon.Tags = tags.ToArray();
                        }
                    } else
                    {
                        // Any files path marks the icon for saving; only "/files/svg.simplified"
                        // clears the simplified SVG.
                        isSvgChanged = true;
                        if (operationPathParts.Length == 3 && operationPathParts[2] == "svg.simplified")
                        {
                            icon.SvgS = null;
                        }
                    }
                    break;
                case "subcategories":
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Sets one icon field from the operation value, chosen by the first path segment. Parse
        /// failures, such as a null or non-numeric popularity, throw and are counted by
        /// OnApplyRevision.
        /// </summary>
        private void ExecuteOperationReplace(Icon icon, DatabaseRevision_v2.DataUpdate.Operation operation, ref bool isSvgChanged)
        {
            string value = operation.Value?.ToString();
            string[] operationPathParts = operation.Path.Split('/');
            string operationPart = operationPathParts.Length > 1 ? operationPathParts[1] : "-";

            int indexInArray = -1;

            if (operationPathParts.Length > 2)
            {
                // The index is parsed only when the last segment is all digits, so "/tags/-" keeps
                // -1 and is ignored, unlike in add and remove.
                if (operationPathParts.Last().All(ch => Char.IsDigit(ch)))
                {
                    int.TryParse(operationPathParts.Last(), out indexInArray);
                }
            }

            switch (operationPart)
            {
                case "platform":
                    icon.Platform = value.ParsePlatformCode();
                    break;

                case "popularity":
                    icon.Popularity = int.Parse(value);
                    break;

                case "category":
                    icon.Category = value;
                    break;

                case "subcategories":
                    if (value == null)
                    {
                        icon.SubCategory = null;
                    }
                    else
                    {
                        // A value with a comma is read as a JSON object mapping category to
                        // subcategory. {"a":"x","b":"y"} with Category "b" gives "y"; with a
                        // category not among the keys it gives the first entry enumerated. Any
                        // other value is stored as it is.
                        if (value.Contains(','))
                        {
                            var subcats = JsonConvert.DeserializeObject<System.Collections.Generic.Dictionary<string, string>>(value);
                            icon.SubCategory = subcats.ContainsKey(icon.Category) ? subcats[icon.Category] : subcats.FirstOrDefault().Value;
                        }
                        else
                        {
                            icon.SubCategory = value;
                        }
                    }
                    break;

                case "files":
                    // Both SVG fields go through FixSvg; any other files path is logged but still
                    // marks the icon for saving.
                    isSvgChanged = true;
                    if (operation.Path == "/files/svg")
                    {
                        icon.Svg = FixSvg(value);
                    }
                    else if (operation.Path == "/files/svg.simplified")
                    {
                        icon.SvgS = FixSvg(value);
                    }
                    else
                    {
                        Logger.Log($"Undefined operation path {operation.Path} for icon {icon.Id}", LogStatus.Fail, "Sync");
                    }
                    break;

                case "canonical_name":
                    icon.Name = value;
                    break;

                // Name is set only from canonical_name, so name operations are ignored.
                case "name":
                    break;

                case "tags":
                    // Replaces only at an existing index, lower-casing the value like other tags.
                    if (indexInArray > -1 && icon != null && icon.Tags != null && icon.Tags.Length > indexInArray)
                    {
                        icon.Tags[indexInArray] = value?.ToLower();
                    }
                    break;

                case "created":
                    // The value is parsed as a long and converted with FromUnixTime; a null or
                    // non-numeric value throws.
                    icon.CreatedDate = long.Parse(value).FromUnixTime();
                    break;

                case "copyright":
                default:
                    break;
            }
        }


        /// <summary>
        /// Builds a new icon from DataCreate and adds it. The subcategory is the entry for the
        /// icon's category, else the first entry, else null when none are given. Tags are
        /// lower-cased, and the simplified SVG is set only when present.
        /// </summary>
        private void ActionCreate(DatabaseRevision_v2.Change change)
        {
            Icon icon = new Icon();

            DatabaseRevision_v2.DataCreate dataCreate = change.Data as DatabaseRevision_v2.DataCreate;
            icon.Id = dataCreate.IconID;
            icon.Name = dataCreate.Name;
            icon.Category = dataCreate.Category;
            icon.SubCategory = dataCreate.SubCategories == null ? null : (dataCreate.SubCategories.TryGetValue(icon.Category, out string subCategory) ? subCategory : dataCreate.SubCategories.FirstOrDefault().Value);
            icon.CreatedDate = dataCreate.Created.FromUnixTime();
            icon.Platform = dataCreate.Platform.ParsePlatformCode();
            icon.Popularity = dataCreate.Popularity;
            icon.Tags = dataCreate.Tags?.Select(x => x.ToLower()).ToArray();
            icon.Svg = FixSvg(dataCreate.Svg.Svg);
            if (dataCreate.Svg.SvgSimplified != null)
            {
                icon.SvgS = FixSvg(dataCreate.Svg.SvgSimplified);
            }
            _localStorage.Add(icon);
        }

        /// <summary>
        /// Instance wrapper over ForcedFixSvg, used by create and replace.
        /// </summary>
        public string FixSvg(string svg)
        {
            return ForcedFixSvg(svg);
        }

        /// <summary>
        /// Normalises SVG text in a fixed order. It undoes escaping and outer quotes and strips or
        /// shortens attributes. It then drops declarations, processing instructions and the title,
        /// puts back the namespaces that styles or xlink references need, and collapses whitespace.
        /// On any exception it logs and returns the text as far as it got, and a null input returns
        /// null.
        /// </summary>
        public static string ForcedFixSvg(string svg)
        {
            try
            {
                // The verbatim strings match a backslash followed by r, n or t, the two-character
                // escapes, not control characters; escaped quotes become plain quotes.
                svg = svg
                     .Replace(@"\r", "")
                     .Replace(@"\n", "")
                     .Replace(@"\t", "")
                     .Replace("\\\"", "\"")
                     .Trim();

                // Removes one leading and one trailing double quote, which remain when the SVG
                // arrives as a quoted string.
                if (svg.StartsWith("\""))
                {
                    svg = svg.Substring(1);
                }
                if (svg.EndsWith("\""))
                {
                    svg = svg.Remove(svg.Length - 1);
                }
                svg = svg.Trim();

                // Removes both namespace declarations and common default attributes and shortens
                // black and white colours; for example, fill="#000000" becomes fill="#000". Spaces
                // around the path commands L, l, C, c, M and Z and before tag ends are dropped.
                svg = svg
                     .Replace(" xmlns=\"http://www.w3.org/2000/svg\"", "")
                     .Replace(" xmlns:xlink=\"http://www.w3.org/1999/xlink\"", "")
                     .Replace("fill-opacity:1;", "")
                     .Replace("stroke-opacity=\"1\"", "")
                     .Replace("stroke-miterlimit:10;", "")
                     .Replace(" fill-opacity=\"1\"", "")
                     .Replace(" stroke-opacity:1;", "")
                     .Replace(" stroke-miterlimit=\"10\"", "")
                     .Replace(" id=\"surface1\"", "")
                     .Replace(" id=\"Layer_1\"", "")
                     .Replace(" data-name=\"Layer 1\"", "")
                     .Replace(" version=\"1.1\"", "")
                     .Replace(" version=\"1.0\"", "")
                     .Replace(" xml:space=\"preserve\"", "")
                     .Replace(" overflow=\"visible\"", "")
                     .Replace(" font-family=\"Bitstream Vera Sans\"", "")
                     .Replace("\"#000000\"", "\"#000\"")
                     .Replace("\"#FFFFFF\"", "\"#FFF\"")
                     .Replace("\"#ffffff\"", "\"#fff\"")
                     .Replace(":#000000;", ":#000;")
                     .Replace(":#FFFFFF;", ":#FFF;")
                     .Replace(":#ffffff;", ":#fff;")
                     .Replace(" l ", "l")
                     .Replace(" L ", "L")
                     .Replace(@"""M ", @"""M")
                     .Replace(" Z\"", @"Z""")
                     .Replace(" C ", "C")
                     .Replace(" c ", "c")
                     .Replace(" />", "/>")
                     .Replace(" >", ">")
                     .Replace(" \"/>", "\"/>")
                     .Replace(" style=\" \"", "");

                svg = DocTypeRegex.Replace(svg, "");

                svg = XmlTagRegex.Replace(svg, "");

                svg = TitleTagRegex.Replace(svg, "");

                // Embedded style blocks get a type attribute, and every "cls-" anywhere in the
                // text becomes "cls", in class names and their references alike.
                if (svg.Contains("<style>"))
                {
                    svg = svg.Replace("<style>", "<style type=\"text/css\">");
                    svg = svg.Replace("cls-", "cls");
                }

                // The namespaces stripped above are added back only when the markup needs them:
                // xlink when an xlink: prefix appears, and the SVG namespace when any style is
                // present. Both insert after "<svg ", so a root tag with no attributes gets
                // neither.
                if (svg.Contains("xlink:"))
                {
                    svg = svg.Replace("<svg ", "<svg xmlns:xlink=\"http://www.w3.org/1999/xlink\" ");
                }
                if (svg.Contains("<style") || svg.Contains(" style=\""))
                {
                    svg = svg.Replace("<svg ", "<svg xmlns=\"http://www.w3.org/2000/svg\" ");
                }

                // Real CR and tab characters are dropped and newlines become spaces. Each pass
                // halves a run of spaces, rounding up, so the four passes collapse runs of up to
                // 16 spaces: 16, 8, 4, 2, 1.
                svg = svg.Replace("\r", "")
                    .Replace("\t", "")
                    .Replace("\n", " ")
                    .Replace("  ", " ")
                    .Replace("  ", " ")
                    .Replace("  ", " ")
                    .Replace("  ", " ")
                    .Replace("> <", "><")
                    .Trim();

                return svg;
            }
            catch(Exception e)
            {
                Logger.Log("Failed to fix SVG", LogStatus.Fail, "Sync");
                Logger.Log(e, "Sync");
                return  svg;
            }
        }

        /// <summary>
        /// SyncRemoteStorage keeps no fields, so only local storage needs disposing.
        /// </summary>
        public void Dispose()
        {
            _localStorage.Dispose();
        }
    }
}
