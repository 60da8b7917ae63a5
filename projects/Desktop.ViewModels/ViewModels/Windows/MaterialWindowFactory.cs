/*
 * Builds desktop item view models. Create picks the container class for a material kind, marks it
 * focused and gives it a fresh entity that records only that kind. CreatePDFViewerViewModel wraps
 * an existing file container in a PDF viewer. The viewer shares the file's entity and copies its
 * bounds, z-order, selection, layout root, title and first-showing flag. It also takes over the
 * file's group lists and holds the file as its only Files entry.
 */
using Common.Library;
using Desktop.Models.Windows;

namespace Desktop.ViewModels.Windows
{
    /// <summary>
    /// B2D:ウィンドウファクトリー
    /// </summary>
    public class MaterialWindowFactory
    {
        /// <summary>
        /// B2D:素材作成
        /// </summary>
        /// <param name="type">素材種別。</param>
        /// <returns>作成した素材を戻す。</returns>
        public WindowContainerViewModel Create(EntityMaterial.MaterialTypes type)
        {
            WindowContainerViewModel material = null;
            switch (type)
            {
                case EntityMaterial.MaterialTypes.Memo:
                    material = new MemopadContainerViewModel();
                    break;

                case EntityMaterial.MaterialTypes.Image:
                    material = new ImageviewerContainerViewModel();
                    break;

                case EntityMaterial.MaterialTypes.StackFile:
                    material = new StackfileContainerViewModel();
                    break;

                case EntityMaterial.MaterialTypes.File:
                    material = new FileContainerViewModel();
                    break;
            }

            material.IsFocus = true;
            // Replaces whatever entity the container's constructor set with a new one whose
            // MaterialType is the requested kind.
            material.Entity = new EntityMaterial
            {
                MaterialType = type
            };
            return material;
        }

        /// <summary>
        /// B2D:PDFビューア作成
        /// </summary>
        /// <param name="vm">素材。</param>
        /// <returns>作成したPDFビューアを戻す。</returns>
        public PDFViewerViewModel CreatePDFViewerViewModel(FileContainerViewModel vm)
        {
            var pvVM = new PDFViewerViewModel();
            // Assigns the same entity object, so the viewer and the file container share it and
            // changes through either reach both.
            pvVM.Entity = vm.Entity;
            pvVM.X = vm.Entity.DisplayArrange.X;
            pvVM.Y = vm.Entity.DisplayArrange.Y;
            pvVM.Width = vm.Entity.DisplayArrange.Width;
            pvVM.Height = vm.Entity.DisplayArrange.Height;
            pvVM.Entity.DisplayArrange = new System.Drawing.Rectangle((int)pvVM.X, (int)pvVM.Y, (int)pvVM.Width, (int)pvVM.Height);
            pvVM.ZIndex = vm.Entity.ZIndex;
            pvVM.IsSelected = vm.IsSelected;
            pvVM.LayoutRoot = vm.LayoutRoot;

            vm.ForceCanDrag = true;

            // ビューア内のファイルはドラッグ操作をさせないようにする
            vm.IsInViewer = true;

            // The viewer reads its file container as Files[0], so the file must be the first and
            // only entry.
            pvVM.Files.Add(vm);
            pvVM.Title = vm.Entity.TitleString;

            pvVM.IsFirstShowing = vm.IsFirstShowing;

            foreach (var groupVM in vm.GroupListViewModelList)
            {
                pvVM.GroupListViewModelList.Add(groupVM);
            }

            // Groups move rather than being shared: after they are copied to the viewer, the
            // file's own list is emptied.
            vm.GroupListViewModelList.Clear();
            return pvVM;
        }
    }
}
