using UnityEngine;
using Zenject;

/// <summary>
/// Opens dialogs from their prefabs: each copy is injected before it awakes, then gets OnOpen and
/// OnLoaded with the same data.
/// </summary>
public class DialogOpener
{
    private DiContainer container;

    public DialogOpener(DiContainer container)
    {
        this.container = container;
    }

    public T OpenDialog<T>(T prefab, string data = "") where T : BaseGameDialog
    {
        T dialog = Object.Instantiate(prefab);
        container.InjectGameObject(dialog.gameObject);
        dialog.gameObject.SetActive(true);
        dialog.OnOpen(data);
        dialog.OnLoaded(data);
        return dialog;
    }
}
