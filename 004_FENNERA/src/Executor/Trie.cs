/*
 * Sensitive-word filter built as an Aho-Corasick automaton. The constructor inserts every keyword
 * into a character trie and then sets failure links level by level. A node whose failure target
 * ends a word inherits that word's lengths. VerificationWords walks the content once, following
 * failure links when no child matches, and at each ending node collects the matched substrings. It
 * also overwrites the longest-recorded match with asterisks. The result is returned as an
 * already-resolved promise.
 */
using System.Collections.Generic;
using System.Linq;

namespace FENNERA.Executor
{
    internal class Trie
    {

        private Node rootNode;

        public Trie(string[] keyWords)
        {
            rootNode = new Node();
            rootNode.childNodeMap = new Dictionary<char, Node>();
            // The root fails to itself, which ends the failure-link walks.
            rootNode.failNode = rootNode;

            foreach (var item in keyWords)
            {
                // Empty or null keywords are skipped inside BuildTrieNodes, so the root can stay
                // without children.
                BuildTrieNodes(ref rootNode, item);
            }

            // Each queue entry pairs a node with its parent. The root starts paired with itself.
            Queue<Tuple<Node, Node>> nodeQueue = new Queue<Tuple<Node, Node>>();

            nodeQueue.Enqueue(new Tuple<Node, Node>(rootNode, rootNode));

            BuildFailNode(nodeQueue);
        }

        class Node
        {
            public char nodeChar;
            public Dictionary<char, Node> childNodeMap;
            // 该节点被匹配到时, 往敏感词字符串添加 * 号的数量
            public List<int> ints;
            //失败指针
            public Node failNode;

            public bool isEnd
            { // 用来标识是否到达了 尾节点
                get { return this.ints != null; }
            }
        }

        private void BuildTrieNodes(ref Node node, string word)
        {
            if (string.IsNullOrEmpty(word))
            {
                return;
            }

            // 循环控制指针要去哪里
            Node tempNode = node;
            int length = word.Length;
            for (int i = 0; i < length; i++)
            {
                char c = word[i];
                //当前节点 子集合一个都没有时  为字集合初使化一个
                if (tempNode.childNodeMap == null)
                {
                    tempNode.childNodeMap = new Dictionary<char, Node>();
                }

                Dictionary<char, Node> childMap = tempNode.childNodeMap;

                // 现在的情况存不存在 用c 作为 key 的节点 
                if (!childMap.ContainsKey(c))
                {
                    //如果不存在则创建 并 存在 该集合以备后用
                    Node tempNextNode = new Node();
                    tempNextNode.nodeChar = c;
                    childMap.Add(c, tempNextNode);
                }

                // 当前节点下一步需要使用的节点 
                tempNode = childMap[c];

                // 如果在最后一步 做终结标记
                if (i >= (length - 1))
                {
                    //防止重复添加
                    if (tempNode.ints == null)
                    {
                        // Duplicate keywords keep a single length entry.
                        tempNode.ints = new List<int>() { length };
                    }
                }
            }
        }
        private void BuildFailNode(Queue<Tuple<Node, Node>> nodeQueue)
        {

            // --------------构建 失败指针---------------
            while (nodeQueue.Count > 0)
            {
                int count = nodeQueue.Count;
                for (int i = 0; i < count; i++)
                {
                    Tuple<Node, Node> item = nodeQueue.Dequeue();
                    Node node = item.x;

                    Node failNode = item.y.failNode;
                    // Climbs the parent's failure chain until it reaches a node that has a child
                    // for this character, or reaches the root.
                    while (failNode != rootNode && (failNode.childNodeMap == null || !failNode.childNodeMap.ContainsKey(node.nodeChar)))
                    {
                        failNode = failNode.failNode;
                    }
                    Dictionary<char, Node> failChildMap = failNode.childNodeMap;

                    // The self check matters for children of the root. Their parent's failure node
                    // is the root, whose matching child is the node itself, so they fall back to
                    // the root.
                    if (failChildMap != null && failChildMap.ContainsKey(node.nodeChar) && (node != failChildMap[node.nodeChar]))
                    {
                        node.failNode = failChildMap[node.nodeChar];
                        if (node.failNode.isEnd)
                        {
                            // 解决  ”爆破“(匹配后面再推出匹配） 与 对|匹配
                            if (node.ints == null)
                            {
                                node.ints = new List<int>();
                            }
                            // Example with the keywords "ab" and "b": the node for "ab" fails to
                            // the node for "b", so its ints become [2, 1].
                            node.ints.AddRange(node.failNode.ints);
                        }
                    }
                    else
                    {
                        // 一级的 结点 他们的失败指针指向根结点
                        node.failNode = rootNode;
                    }

                    // 这里的循环是为了 按照次序(父子前后）获取 当前结点的下一级结点

                    Dictionary<char, Node> childNodeMap = node.childNodeMap;
                    if (childNodeMap != null)
                    {
                        foreach (var childNode in childNodeMap)
                        {
                            nodeQueue.Enqueue(new Tuple<Node, Node>(childNode.Value, node));
                        }
                    }

                }
            }

        }


        //使用 自动机
        public SGPromise<SensitiveWordsResult> VerificationWords(string content)
        {
            // With no keywords, the content is returned unchanged with a null word list.
            if (rootNode.childNodeMap.Count==0) {
                return SGPromise.Resolve(new SensitiveWordsResult(content, null));
            }

            string replaceWords = content;
            HashSet<string> gbWords = new HashSet<string>();
            Node tempNode = this.rootNode;
            int length = content.Length;
            for (int j = 0; j < length; j++)
            {
                char c = content[j];

                // 在该节点的下一层 找下一个 节点 ， 如果没有下一个节点，则指向 ”失败指针“， 如果指向回根节点还没找到，则表示没有下一个匹配的节点
                while (true)
                {
                    Dictionary<char, Node> childMap;
                    // 条件成立表示有可以匹配到的节点
                    if (tempNode.childNodeMap != null && tempNode.childNodeMap.ContainsKey(c))
                    {
                        childMap = tempNode.childNodeMap;
                        tempNode = childMap[c];

                        // 使找到的结点 留在 tempNode,下次用来寻找 以便更新它 
                        // 没有匹配到退出该自循环， 匹配到了往下走，精炼 敏感词
                        break;
                    }
                    else
                    {
                        // 已回到根节点仍未匹配, 退出该自循环
                        if (tempNode == rootNode)
                        {
                            break;
                        }
                        tempNode = tempNode.failNode;
                    }
                }

                // ====以下流程说明有匹配中=======  
                if (tempNode.isEnd)
                {
                    // ”精炼单词“ 

                    // 提取 敏感词
                    foreach (var key in tempNode.ints)
                    {
                        // Each length is measured back from position j. For content "xab" at j =
                        // 2, the ints [2, 1] yield "ab" and "b".
                        gbWords.Add(content.Substring(j + 1 - key, key));
                    }

                    // 生成 匹配到的 * 号 敏感词
                    int gbLength = tempNode.ints[0];
                    string replaceWord = new string('*', gbLength);

                    // 截取 前 新字符串的前部分字符串 生成 * 号 + 原字符串后面的部分
                    replaceWords = replaceWords.Substring(0, j + 1 - gbLength) + replaceWord + replaceWords.Substring(j + 1);
                }
            }
            // The word list is null when nothing matched, never an empty array.
            return SGPromise.Resolve(new SensitiveWordsResult(replaceWords, gbWords.Count > 0 ? gbWords.ToArray() : null));
        }
    }
}
