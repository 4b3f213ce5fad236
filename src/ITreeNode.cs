/*
 * A WinForms tree node that carries a 32-bit cluster number alongside its text and icon indexes,
 * so each entry shown in a tree can be mapped back to a cluster on the volume.
 */
using System;
using System.Windows.Forms;

namespace PEN_Drive
{
    class ITreeNode : TreeNode
    {
        UInt32 ClusterNumber = 0;
        /// <summary>
        /// Starts false and is not changed anywhere in this class, so any meaning it has comes from
        /// the code that sets and reads it.
        /// </summary>
        public Boolean Traced = false;

        public ITreeNode(UInt32 clustnum,string filename,Int32 imageindex)
        {
            ClusterNumber = clustnum;
            Text = filename;
            ImageIndex = imageindex;
            SelectedImageIndex = imageindex; 
        }

        /// <summary>
        /// This overload leaves ImageIndex and SelectedImageIndex at their TreeNode defaults, so
        /// the tree's default image is used.
        /// </summary>
        public ITreeNode(UInt32 clustnum,string filename)
        {
            ClusterNumber = clustnum;
            Text = filename;
        }

        public ITreeNode(UInt32 clustnum,string filename,Int32 imageindex,Int32 SelectedIndex)
        {
            ClusterNumber = clustnum;
            Text = filename;
            ImageIndex = imageindex;
            SelectedImageIndex = SelectedIndex; 
        }

        public UInt32 GetNodeClusterNumber()
        {
            return ClusterNumber;
        }
    }
}
