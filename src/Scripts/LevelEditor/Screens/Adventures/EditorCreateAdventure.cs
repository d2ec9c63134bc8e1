/*
 * Form that creates a new adventure. On confirm it makes a folder under the user content path and
 * writes a starting adventure.def. It then loads that folder as an AdventureMeta, adds it to the
 * adventure list, selects it, shows the editor UI and hides itself. An empty author becomes
 * "Builder" and an empty description a single space before anything is written.
 */
using System.IO;

using UnityEngine;
using TMPro;

namespace MapEditor
{
    public class EditorCreateAdventure : MonoBehaviour
    {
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
        private Transform used;
        [SerializeField]
        private Transform unused;

        private bool shown = false;
        private void Start() {
            //setup custom level icons
            for (int i = 0; i < Game.Defines.customAdventureIcons.Length; i++) {
                selectorIcon.AddValue(Game.Defines.customAdventureIcons[i]);
            }
        }

        private void Update() {
        }

        public void OnNameLabelChanged() {
            buttonCreate.EnableInteraction(string.IsNullOrEmpty(inputName.text) == false);
        }

        public void OnConfirm() {
            if (string.IsNullOrEmpty(inputName.text)) {
                return;
            };
            if (string.IsNullOrEmpty(inputAuthor.text)) {
                inputAuthor.text = "Builder";
            }
            if (string.IsNullOrEmpty(inputDescription.text)) {
                inputDescription.text = " ";
            }

            string path = GamePaths.PathUserContent;
            DirectoryInfo info = new DirectoryInfo(path);
            string name = GetDirectoryFriendlyName();

            // A clash gets a random suffix from 1 to 9998, such as "MyQuest-417", since
            // Random.Range with ints excludes the upper bound.
            if (Directory.Exists(path + "/" + name)) {
                name = name + "-" + Random.Range(1, 9999).ToString();
            }

            DirectoryInfo directory = info.CreateSubdirectory(name);

            StreamWriter writer = new StreamWriter(directory.FullName + "/adventure.def");
            // The mod id field starts at -1, the same value AdventureMeta.modIO_ID starts with for
            // adventures never uploaded.
            writer.WriteLine(inputName.text + ":" + inputAuthor.text + ":" + selectorIcon.SelectedIndex.ToString() + ":" + "-1");
            // A blank second line means no maps are assigned yet. The line layout matches the one
            // EditorAdventureEditor writes.
            writer.WriteLine(" ");
            writer.WriteLine(inputDescription.text);
            writer.Close();



            LiveData.SelectAdventure(CreateNewEntryInAdventureSelect(directory));
            EditorUI.Show(true, false);
            Show(false);
        }

        public void Show(bool show) {
            shown = show;
            gameObject.SetActive(show);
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
                // Keeps a character only if it is not a space and is valid in a file name: "My:
                // Quest?" becomes "MyQuest". The explicit list adds characters that
                // Path.GetInvalidFileNameChars does not include on every operating system.
                if (newValue[i] != ' ' && System.Array.IndexOf(Path.GetInvalidFileNameChars(), newValue[i]) < 0 && "\\/:*?\"<>|".IndexOf(newValue[i]) < 0) {
                    s += newValue[i].ToString();
                }
            }
            return s;
        }
    }
}
