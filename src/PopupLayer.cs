/*
 * Click pushes Unit through the public click subject to every current subscriber.
 */
using UniRx;
using UnityEngine;

public class PopupLayer : MonoBehaviour
{
    public Subject<Unit> click = new Subject<Unit>();

    public void Click()
    {
        click.OnNext(Unit.Default);
    }
}
