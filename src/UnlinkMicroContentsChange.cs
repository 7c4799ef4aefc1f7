/*
 * Records a link target and a response string for each of a set of micro-content nodes, and
 * replays them as a reversible change. Do puts each node back through a saved editor object or
 * through its response text alone, and Undo reapplies the recorded link with one shared response
 * editor. Undo also swaps stored text for the editor a node then holds, so a later Do reuses that
 * same instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TELTATRO.CoreKit;

namespace TELTATRO.CatapultWpfKit
{
    public class UnlinkMicroContentsChange : Change
    {
        public UnlinkMicroContentsChange(MicroContentNode node, string response)
            : this(FromSingleItem(node, response))
        {
        }

        public UnlinkMicroContentsChange(IDictionary<MicroContentNode, string> pairs)
        {
            // LinkTo is read here, at construction, so Undo restores the link each node had before
            // any Do.
            _nodes = pairs
                .Select(x => new UnlinkNode() { Node = x.Key, Link = x.Key.LinkTo, Response = x.Value })
                .ToList();
            // Index-aligned with _nodes; every entry starts as a response, so the first Do takes
            // the response-only path for each node.
            _editors = new List<EditorOrResponse>(_nodes.Count);
            foreach (var node in _nodes)
            {
                _editors.Add(new EditorOrResponse(node.Response));
            }
            
            // The shared viewer is the response editor of the first node, in dictionary order,
            // that has one; it stays null if none does.
            foreach (var node in _nodes)
            {
                if (node.Node.AssociatedResponseEditor is not null)
                {
                    _viewer = node.Node.AssociatedResponseEditor;
                    break;
                }
            }
        }

        public override void Do()
        {
            // Retried because nodes may have gained a response editor since construction; the
            // result is kept for Undo.
            if (_viewer is null)
            {
                foreach (var node in _nodes)
                {
                    if (node.Node.AssociatedResponseEditor is not null)
                    {
                        _viewer = node.Node.AssociatedResponseEditor;
                        break;
                    }
                }
            }

            for (var i = 0; i < _nodes.Count; i++)
            {
                if (_editors[i].IsEditor)
                {
                    _nodes[i].Node.RestoreEditor(_editors[i].Editor);
                } 
                else
                {
                    _nodes[i].Node.RestoreResponseWithoutEditor(_editors[i].Response);
                }
            }
        }

        

        public override void Undo()
        {
            for (var i = 0; i < _nodes.Count; i++)
            {
                if (_editors[i].IsResponse
                    && _nodes[i].Node.AssociatedResponseEditor is not null)
                {
                    // Keeps the live editor so the next Do restores this object rather than
                    // rebuilding from text.
                    _editors[i] = new EditorOrResponse(_nodes[i].Node.AssociatedResponseEditor!);
                }
                // Every node gets the same _viewer, which may be null.
                _nodes[i].Node.SetLinkToAndViewer(_nodes[i].Link, _viewer);
            }
        }

        private static IDictionary<T, V> FromSingleItem<T, V>(T key, V value) where T : notnull
        {
            return new Dictionary<T, V>() { { key, value } };
        }

        private struct UnlinkNode
        {
            public MicroContentNode Node;
            public string? Link;
            public string? Response;
        }

        /// <summary>
        /// Holds either an editor or a response, decided by whether the editor is null; each getter
        /// throws InvalidOperationException when the other kind is held.
        /// </summary>
        private class EditorOrResponse
        {
            MicroContentResponseEditor? _editor;
            string? _response;
            public bool IsEditor => _editor is not null;
            public bool IsResponse => _editor is null;

            public MicroContentResponseEditor Editor
            {
                get
                {
                    if (_editor is null)
                    {
                        throw new InvalidOperationException();
                    }
                    return _editor;
                }
            }

            public string Response
            {
                get
                {
                    if (_editor is not null)
                    {
                        throw new InvalidOperationException();
                    }
                    return _response!;
                }
            }

            public EditorOrResponse(MicroContentResponseEditor editor)
            {
                _editor = editor;
            }

            public EditorOrResponse(string response)
            {
                _response = response;
            }
        }

        List<UnlinkNode> _nodes;
        List<EditorOrResponse> _editors;
        MicroContentResponseEditor? _viewer;
    }
}
