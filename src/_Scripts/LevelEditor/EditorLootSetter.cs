using UnityEngine;

public class EditorLootSetter : Window
{
    public void Show(EditorActor spawner) { }
    public void Show(Container container) { }
}
