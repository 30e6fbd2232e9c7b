/*
 * A node of a doubly linked list whose constructor splices itself between the given neighbours by
 * repointing their links.
 */
using System.Collections.Generic;

namespace LEGO.ModelSDK
{
    public class DoubleLinkedListNode<T>
    {
        public DoubleLinkedListNode<T> left;
        public DoubleLinkedListNode<T> right;
        public T data;

        public DoubleLinkedListNode(DoubleLinkedListNode<T> left, DoubleLinkedListNode<T> right, T data)
        {
            this.left = left;
            this.right = right;

            if (this.left != null)
                this.left.right = this;
            if (this.right != null)
                this.right.left = this;

            this.data = data;
        }

        public List<T> ToStandardList()
        {
            // Collection starts at the node right of this one and stops before the last node,
            // since the loop tests cursor.right. With this, A, B, C it returns [A, B].
            var cursor = right;
            var newList = new List<T>();

            for (; cursor.right != null; cursor = cursor.right)
                newList.Add(cursor.data);

            return newList;
        }
    }
}
