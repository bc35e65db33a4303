/*
 * Ribbon command shared by many buttons, which chooses what to do from the button's Name. For four
 * named buttons it hands a path or address from Utils.blocksDescription to Process.Start. For any
 * other name it loads the described block definition when needed and then places it. The static
 * helpers run AutoCAD command sequences with Utils.Quiet switched on around them: ATTSYNC for one
 * named block, and insert-then-explode of a drawing file.
 */
using System;
using System.Diagnostics;
using System.Windows.Input;
using SC = System.Collections.Generic;

using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.ApplicationServices.Core;
using AcAp = Autodesk.AutoCAD.ApplicationServices.Application;

using Autodesk.Windows;

using System.Runtime.CompilerServices;
using System.Windows.Controls;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.DatabaseServices;
using Acap = Autodesk.AutoCAD.ApplicationServices.Application;
using Autodesk.AutoCAD.ApplicationServices.PreferencesFiles;
using FilesIO = System.IO.File;
using Autodesk.AutoCAD.Runtime;
using syvavel.Helpers;
using System.IO;
using syvavel.Entity;
using syvavel.DataConnection;

namespace syvavel.Command
{
    public class RibbonCommandHandlerInsertBlock : ICommand
    {
        public bool CanExecute(object parameter)
        {
            return true;
        }

        public event EventHandler CanExecuteChanged;

        public void Execute(object parameter)
        {
            if (parameter is RibbonButton)
            {
                var button = parameter as RibbonButton;

                // Button names are the keys into Utils.blocksDescription, so renaming a button
                // breaks its lookup.
                switch (button.Name)
                {
                    // The four document-style buttons each pass PathBlocks to Process.Start. A
                    // name that is missing from blocksDescription does nothing.
                    case "Типовые проекты":
                        if (Utils.blocksDescription.ContainsKey(button.Name))
                        {
                            BlocksDescription blockDescri = Utils.blocksDescription[button.Name];
                            Process.Start(blockDescri.PathBlocks);
                        }
                        break;
                    case "Рекомендации по применению":
                        if (Utils.blocksDescription.ContainsKey(button.Name))
                        {
                            BlocksDescription blockDescri = Utils.blocksDescription[button.Name];
                            Process.Start(blockDescri.PathBlocks);
                        }
                        break;
                    case "Техническая поддержка":
                        if (Utils.blocksDescription.ContainsKey(button.Name))
                        {
                            BlocksDescription blockDescri = Utils.blocksDescription[button.Name];
                            Process.Start(blockDescri.PathBlocks);
                        }
                        break;
                    case "Информация о компании":
                        if (Utils.blocksDescription.ContainsKey(button.Name))
                        {
                            BlocksDescription blockDescri = Utils.blocksDescription[button.Name];
                            Process.Start(blockDescri.PathBlocks);
                        }
                        break;
                    default:
                        if (Utils.blocksDescription.ContainsKey(button.Name))
                        {
                            // Stores the button name in shared Utils state before BlockInsert
                            // runs, because BlockInsert takes no arguments.
                            Utils.BlockJigInsertName = button.Name;
                            BlocksDescription blockDescri = Utils.blocksDescription[button.Name];

                            BlockTableRecord blockTableRecord = Utils.CheckBlockInModel(blockDescri.NameBlock);

                            // When the definition is not yet in the drawing, it is loaded from the
                            // file at PathBlocks. Later clicks find the definition and skip the
                            // load.
                            if (blockTableRecord == null)
                            {
                                Utils.InsertBlockFromFile(blockDescri.NameBlock, blockDescri.PathBlocks);
                            }

                            // The second lookup checks that the load worked. If the definition is
                            // still missing, nothing is placed.
                            blockTableRecord = Utils.CheckBlockInModel(blockDescri.NameBlock);
                            if (blockTableRecord != null)
                            {
                                Utils.BlockInsert();
                            }
                        }
                        break;
                }     
            }
        }

        /// <summary>
        /// Обновляем атрибуты блока
        /// </summary>
        public static async void UpdateAtt(string nameBlock)
        { 
            var dm = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager;
            var doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            if (null == doc)
                return;

            var ed = doc.Editor;
            // Quiet("off") comes after the try, and the catch discards any exception from the
            // command. Because of this, the mode is switched off again even if ATTSYNC fails.
            Utils.Quiet("on");

            try
            {
                // CommandAsync runs inside ExecuteInCommandContextAsync so it has a command
                // context. The arguments _N, the block name and a blank answer the command's
                // prompts in order.
                await dm.ExecuteInCommandContextAsync(async (obj) =>
                {
                    await ed.CommandAsync("_ATTSYNC", "_N", nameBlock, " ");
                }, null);
            }
            catch
            {
            }

            Utils.Quiet("off");
        }

        /// <summary>
        /// Inserts the drawing at pathBlock with -INSERT at scale 1 and rotation 0, then explodes
        /// the last entity so its contents become separate objects. Returns at once if doc is null.
        /// </summary>
        public static async void InsertBlock(Document doc, string pathBlock)
        {  
            var dm = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager;
            if (null == doc)
                return;

            Utils.Quiet("on");

            var ed = doc.Editor;
            try
            {
                await dm.ExecuteInCommandContextAsync(async (obj) =>
                {
                    // Both commands run one after the other in a single command context, so _last
                    // refers to what -INSERT has just created.
                    ed.Command("_.-INSERT", pathBlock, "_S", "1", "_R", "0");
                    ed.Command("_explode", "_last");
                }, null);
            }
            catch
            {
            }
            Utils.Quiet("off");
        }
    }
}
