using System;
using System.Collections.Generic;
using FairyGUI;
using UnityEngine;

namespace ELNEVAN.MagicalBallSort.UI
{
    /// <summary>
    /// Opens each dialog as the UI package component named after its class. The root is named after the class too,
    /// which is what every close handler tests the touch target's name against.
    /// </summary>
    public class UIManager
    {
        private readonly List<KeyValuePair<IDialog, GComponent>> pages = new List<KeyValuePair<IDialog, GComponent>>();

        /// <summary>onTop false puts the page under every open one (MainPage, the board's bar).</summary>
        public void Open(IDialog page, bool onTop = true)
        {
            string name = page.GetType().Name;
            GComponent view = CreateObject(name).asCom;
            view.name = name;
            view.SetSize(GRoot.inst.width, GRoot.inst.height);
            GRoot.inst.AddChildAt(view, onTop ? GRoot.inst.numChildren : 0);
            pages.Add(new KeyValuePair<IDialog, GComponent>(page, view));
            page.OnCreate(view);
        }

        public void Close(GComponent view)
        {
            int index = pages.FindIndex(p => p.Value == view);
            if (index < 0) return;
            IDialog page = pages[index].Key;
            pages.RemoveAt(index);
            view.Dispose();
            page.OnDestroy();
        }

        public void Close(Type pageType)
        {
            foreach (var p in pages.FindAll(p => p.Key.GetType() == pageType)) Close(p.Value);
        }

        public void CloseAll()
        {
            foreach (var p in pages.ToArray()) Close(p.Value);
        }

        public GObject CreateObject(string name)
        {
            return UIPackage.CreateObject(ScriptConst.UIPackageName, name);
        }

        /// <summary>Shows the component or image on top of everything at position.</summary>
        public GObject AddObject(string name, Vector2 position)
        {
            GObject obj = CreateObject(name);
            obj.SetXY(position.x, position.y);
            GRoot.inst.AddChild(obj);
            return obj;
        }
    }
}
