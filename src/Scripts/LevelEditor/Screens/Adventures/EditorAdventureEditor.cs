/*
 * Edits the adventure held in LevelEditor.ActiveAdventure: its name, author, description, icon,
 * cover, and which of its map files are assigned and in what order. Map files are shown by pooled
 * entry objects that sit under two transforms, used and unused. The child order under used is the
 * map order, numbered from 1. OnConfirm writes this state to adventure.def in the adventure folder
 * and rebuilds the meta's map lists from the two transforms. UploadAdventure validates the inputs,
 * copies them into the meta and saves. It creates a mod.io profile when the adventure has no id
 * yet, saves that id, then uploads the folder as a modfile.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;
using ModIO;

namespace MapEditor
{
    public class EditorAdventureEditor : Window
    {
        [SerializeField]
        private GameObject entryPrefab;

        [SerializeField]
        private TMP_InputField inputName;

        [SerializeField]
        private TMP_InputField inputAuthor;

        [SerializeField]
        private TMP_InputField inputDescription;

        [SerializeField]
        private EditorSelectorBar selectorIcon;

        [SerializeField]
        private ButtonEffect buttonCreate;

        [SerializeField]
        private EditorAdventureSelect adventureSelect;

        [SerializeField]
        private RawImage coverImage;

        /// <summary>
        /// Pool of entry objects. It grows in RefreshMaps and is never shrunk, and spare entries
        /// stay hidden under the unused transform.
        /// </summary>
        [SerializeField]
        private List<EditorFileLevelEntry> levelEntries = new List<EditorFileLevelEntry>();

        [SerializeField]
        private Transform used;
        [SerializeField]
        private Transform unused;

        [SerializeField]
        private Transform authMessage;

        [SerializeField]
        private Button authButton;

        private bool initialized = false;
        /// <summary>
        /// Runs once per window lifetime. The flag is set only at the end, after the inputs, icon
        /// selector, map entries and cover have been filled from the active adventure.
        /// </summary>
        private void Initialize() {
            if (initialized) {
                return;
            }

            //mod auth
            authButton.onClick.AddListener(() => {
                // Clicking the auth button hides the message that UploadAdventure shows when
                // mod.io is not authenticated.
                authMessage.gameObject.SetActive(false);
            });

            //setup ui with information about current meta
            inputName.text = LevelEditor.ActiveAdventure.name;
            inputAuthor.text = LevelEditor.ActiveAdventure.author;
            inputDescription.text = LevelEditor.ActiveAdventure.description;

            selectorIcon.SelectItem(LevelEditor.ActiveAdventure.iconIdx);

            RefreshMaps(true);

            //setup custom level icons
            for (int i = 0; i < Game.Defines.customAdventureIcons.Length; i++) {
                selectorIcon.AddValue(Game.Defines.customAdventureIcons[i]);
            }
            //resize icon selector horizontal layout group
            used.GetComponent<ContentScaler>().ForceUpdate();

            //set image
            coverImage.texture = LevelEditor.ActiveAdventureCover;


            initialized = true;
        }

        protected override void OnStart() {
        }

        private void RefreshMaps(bool firstTime = false) {
            //remember that the level entries need to be active for the folder content drag and drop to work !!!!!!

            //first, ensure we have enough entries
            int difference = LevelEditor.ActiveAdventure.mapsCountAll - levelEntries.Count;
            if (difference > 0) { //increase entries
                for (int i = 0; i < difference; i++) {
                    GameObject go = Instantiate(entryPrefab, unused);
                    levelEntries.Add(go.GetComponent<EditorFileLevelEntry>());
                }
            }

            //hide and move all prefabs back into unused
            foreach (EditorFileLevelEntry entry in levelEntries) {
                // Hiding and reparenting every entry first clears the previous layout, so entries
                // left over from a larger adventure stay hidden.
                entry.gameObject.SetActive(false);
                entry.transform.SetParent(unused);
            }

            int i2 = 0;
            //setup used levels
            foreach (string file in LevelEditor.ActiveAdventure.mapsFiles) {
                levelEntries[i2].gameObject.SetActive(true);
                levelEntries[i2].Setup(file, this);
                levelEntries[i2].SetStlye(EditorFileLevelEntry.Style.used);
                levelEntries[i2].SetId(i2 + 1);
                // Reparenting in list order makes the child order under used match mapsFiles, with
                // ids starting at 1.
                levelEntries[i2].transform.SetParent(used);
                i2++;
            }
            //setup unused
            foreach (string file in LevelEditor.ActiveAdventure.mapsFilesUnused) {
                levelEntries[i2].gameObject.SetActive(true);
                levelEntries[i2].Setup(file, this);
                levelEntries[i2].SetStlye(EditorFileLevelEntry.Style.unused);
                levelEntries[i2].transform.SetParent(unused);
                i2++;
            }


        }

        public void OnNameLabelChanged() {
            // Create stays disabled while the name is empty, matching the empty-name return in
            // OnConfirm.
            buttonCreate.EnableInteraction(string.IsNullOrEmpty(inputName.text) == false);
        }

        public void OnConfirm() {
            if (string.IsNullOrEmpty(inputName.text)) {
                return;
            };

            // The file is written in three parts: a header line name:author:icon:modId, a line of
            // used map file names joined by colons, and the description written last without a
            // trailing newline. This StreamWriter replaces any existing adventure.def.
            StreamWriter writer = new StreamWriter(new DirectoryInfo(LevelEditor.ActiveAdventure.path).FullName + "/adventure.def");
            // modIO_ID stays -1 until the first upload stores a real id.
            writer.WriteLine(inputName.text + ":" + inputAuthor.text + ":" + selectorIcon.SelectedIndex.ToString() + ":" + LevelEditor.ActiveAdventure.modIO_ID.ToString());

            // Only the map lists of the meta are rebuilt here. Name, author, description and icon
            // reach the meta through SaveAdventureMeta.
            string fileNames = "";

            //clear map lists first, cause were going to replace them totally
            LevelEditor.ActiveAdventure.mapsFiles.Clear();
            LevelEditor.ActiveAdventure.mapsFilesUnused.Clear();

            for (int i = 0; i < used.childCount; i++) {
                //we store in the def, and in the meta, assigned maps first
                string fileName = used.GetChild(i).GetComponent<EditorFileLevelEntry>().FileName;
                fileNames += fileName;
                // Separators go only between names: maps m1, m2 and m3 give "m1:m2:m3".
                if (i < used.childCount - 1) {
                    fileNames += ":";
                }
                LevelEditor.ActiveAdventure.mapsFiles.Add(fileName);
            }

            for (int i = 0; i < unused.childCount; i++) {
                //then unused maps
                if (unused.GetChild(i).gameObject.activeSelf) { //only save ACTIVE unused maps
                    string fileName = unused.GetChild(i).GetComponent<EditorFileLevelEntry>().FileName;
                    LevelEditor.ActiveAdventure.mapsFilesUnused.Add(fileName);
                }
            }

            writer.WriteLine(fileNames);

            writer.Write(inputDescription.text);
            writer.Close();
        }

        private void SaveAdventureMeta() {
            LevelEditor.ActiveAdventure.name = inputName.text;
            LevelEditor.ActiveAdventure.author = inputAuthor.text;
            LevelEditor.ActiveAdventure.description = inputDescription.text;
            // The selected icon index is narrowed to a byte for the meta.
            LevelEditor.ActiveAdventure.iconIdx = (byte)selectorIcon.SelectedIndex;
        }


        protected override void OnShow() {
            // The first show fills everything through Initialize, which also refreshes the maps.
            // Later shows only rebuild the map entries from the meta.
            if (initialized) {
                RefreshMaps();
                return;
            }
            Initialize();
        }


        private AdventureMeta CreateNewEntryInAdventureSelect(DirectoryInfo directory) {
            AdventureMeta loadedMap = UserContentData.GetMeta(directory, true);
            adventureSelect.AddItem(loadedMap);
            return loadedMap;
        }

        private string GetDirectoryFriendlyName() {
            string newValue = inputName.text;
            string s = "";
            for (int i = 0; i < newValue.Length; i++) {
                if (newValue[i] != ' ') {
                    s += newValue[i].ToString();
                }
            }
            return s;
        }

        public void AddToUsed(EditorFileLevelEntry entry) {
            // SetParent appends the entry as the last child, so its id is the new used count: with
            // 3 maps already used, it gets id 4.
            entry.transform.SetParent(used);
            entry.SetStlye(EditorFileLevelEntry.Style.used);
            entry.SetId(entry.transform.GetSiblingIndex() + 1);
        }

        public void AddToUnused(EditorFileLevelEntry entry) {
            // The old position is read before reparenting, because the entries after it shift up
            // one place once it leaves.
            int i = entry.transform.GetSiblingIndex();
            entry.transform.SetParent(unused);
            //reassign order for maps following the one we just unussed, since theres now an empty spot for them and they're gonna move
            for (int j = i; j < used.childCount; j++) {
                used.GetChild(j).GetComponent<EditorFileLevelEntry>().SetId(j + 1);
            }
            entry.SetStlye(EditorFileLevelEntry.Style.unused);
        }

        public void MoveUp(EditorFileLevelEntry entry) {
            // Works on the entry's place under used and swaps it with the entry before it.
            int i = entry.transform.GetSiblingIndex();
            if (i == 0) {
                return;
            }
            i--;
            entry.transform.SetSiblingIndex(i);
            entry.SetId(i + 1);

            // Only the neighbour pushed down needs a new id. Moving index 2 up gives the entry id
            // 2, and the neighbour, now at index 2, gets id 3.
            used.GetChild(i + 1).GetComponent<EditorFileLevelEntry>().SetId(i + 2);
        }

        public void MoveDown(EditorFileLevelEntry entry) {
            int i = entry.transform.GetSiblingIndex();
            // Entries at index 9 or later are not moved further down.
            if (i >= 9) {
                return;
            }
            i++;
            entry.transform.SetSiblingIndex(i);
            entry.SetId(i + 1);

            // Renumbers the neighbour pushed up. Moving index 3 down gives the entry id 5, and the
            // neighbour, now at index 3, gets id 4.
            used.GetChild(i - 1).GetComponent<EditorFileLevelEntry>().SetId(i);
        }


        /// <summary>
        /// Writes adventure.def from the current UI state through OnConfirm.
        /// </summary>
        public void Save() {
            OnConfirm();
        }

        private void ValidateAdventure() {
            // Checks the rules in order and shows a message only for the first one that fails.
            if (used.childCount == 0) {
                MessageBox.ShowMessage("No Maps Assigned", "You need to <color=yellow>assign at least one map</color> to the Adventure before uploading it.", null);
                return;
            }
            if (string.IsNullOrEmpty(inputName.text)) {
                MessageBox.ShowMessage("Name Needed", "You need to <color=yellow>set Adventure Name</color> before uploading it.", null);
                return;
            }
            if (string.IsNullOrEmpty(inputDescription.text)) {
                MessageBox.ShowMessage("Description Needed", "You need to <color=yellow>set Adventure Description</color> before uploading it.", null);
                return;
            }
        }

        /// <summary>
        /// This is async void, so the caller does not wait for it; progress and results are
        /// reported through EditorLoading.
        /// </summary>
        public async void UploadAdventure() {
            if (!LevelEditor.ModIoAuthenticated) {
                authMessage.gameObject.SetActive(true);
                return;
            }
            // Same three rules as ValidateAdventure, which is called only to show the matching
            // message.
            if (used.childCount == 0 || string.IsNullOrEmpty(inputName.text) || string.IsNullOrEmpty(inputDescription.text)) {
                ValidateAdventure();
                return;
            }
            // The meta is updated before saving because the profile details below are read from
            // the meta, not from the inputs.
            SaveAdventureMeta();
            Save();


            // -1 stands for no profile yet. Any stored id of 0 or more selects the update path.
            ModId modId = new ModId(-1);
            bool updating = false;
            if (LevelEditor.ActiveAdventure.modIO_ID >= 0) {
                modId = new ModId(LevelEditor.ActiveAdventure.modIO_ID);
            }

            EditorLoading.Show((modId.id == -1) ? EditorLoading.Type.create : EditorLoading.Type.update);

            //upload mod.io
            ModProfileDetails details = new ModProfileDetails();
            details.name = LevelEditor.ActiveAdventure.name;
            details.summary = LevelEditor.ActiveAdventure.description;

            details.logo = LevelEditor.ActiveAdventureCover;

            ModfileDetails modFile = new ModfileDetails();

            // The whole adventure folder is uploaded as the modfile content.
            modFile.directory = LevelEditor.ActiveAdventure.path;

            if (modId.id == -1) {
                // A fresh profile is created only when no id was stored.
                var result = await ModIOUnityAsync.CreateModProfile(ModIOUnity.GenerateCreationToken(), details);
                if (!result.result.Succeeded()) {
                    EditorLoading.ShowError("Adventure upload failed : " + result.result.message);
                    return;
                }
                modId = new ModId(result.value.id);
                LevelEditor.ActiveAdventure.modIO_ID = modId.id;
                // Saving right away writes the new id into adventure.def before the modfile
                // upload, whose result does not undo it.
                Save();
            }
            else {
                //we are updating
                updating = true;
            }
            modFile.modId = modId;

            var result2 = await ModIOUnityAsync.UploadModfile(modFile);
            if (result2.Succeeded()) {
                EditorLoading.ShowSuccess("Adventure '" + LevelEditor.ActiveAdventure.name + "' successfully " + (updating ? "updated" : "uploaded"));
                LevelEditor.ActiveAdventure.modIO_ID = modId.id;
                Save();
            }
            else {
                EditorLoading.ShowError("Adventure " + (updating ? "update" : "upload") + " failed : " + result2.message);
            }
        }

        public void RefreshImage() {
            // Reloads the cover from the adventure folder before showing it.
            LevelEditor.SetAdventureCoverTexture(LevelEditor.ActiveAdventure.path);
            coverImage.texture = LevelEditor.ActiveAdventureCover;
        }
    }
}
