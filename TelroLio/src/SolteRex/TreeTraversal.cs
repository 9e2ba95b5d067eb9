/*
 * Walks a tree or forest depth-first in pre-order, lazily yielding each node before its children,
 * which the caller's recursion delegate supplies.
 */
using System;
using System.Collections.Generic;

namespace SolteRex
{
    static class TreeTraversal
    {
        public static IEnumerable<T> PreOrder<T>(T root, Func<T, IEnumerable<T>> recursion)
        {
            return PreOrder(new T[] { root }, recursion);
        }

        public static IEnumerable<T> PreOrder<T>(IEnumerable<T> input, Func<T, IEnumerable<T>> recursion)
        {
            var stack = new Stack<IEnumerator<T>>();
            try
            {
                stack.Push(input.GetEnumerator());
                while (stack.Count > 0)
                {
                    while (stack.Peek().MoveNext())
                    {
                        T element    = stack.Peek().Current;
                        yield return element;

                        IEnumerable<T> children = recursion(element);

                        // A null result marks a leaf. Pushing the child enumerator makes the inner
                        // loop descend into it before it resumes the siblings.
                        if (children != null)
                            stack.Push(children.GetEnumerator());
                    }
                    stack.Pop().Dispose();
                }
            }
            finally
            {
                // Runs when the caller stops enumerating early, and disposes every enumerator that
                // is still open.
                while (stack.Count > 0)
                {
                    stack.Pop().Dispose();
                }
            }
 
        }
    }
}
