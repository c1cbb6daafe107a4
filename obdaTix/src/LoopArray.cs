/*
 * Hands out a fixed set of _Image16G buffers in ring order and takes them back. The constructor
 * links each image to its LoopArrayItem through tag, so Push finds the item without a search. Pop
 * takes the slot at _begin and marks it busy. Push marks the item free and moves _end on, storing
 * nothing at a position, so images come out again in construction order.
 */
using Stan._Image;

namespace obdaTix
{
	public class LoopArray
    {
        LoopArrayItem[] _items;
        int _begin = 0;
        int _end = 0;

        public LoopArray(_Image16G[] elems)
        {
            _items = new LoopArrayItem[elems.Length];


            for (int cyc = 0; cyc < elems.Length; cyc++)
            {
                _items[cyc] = new LoopArrayItem(elems[cyc]);
                elems[cyc].tag = _items[cyc];
            }
            // Every slot is free at the start; as _begin == _end means none is, Length - 1 can be
            // taken before the first Push.
            _end = elems.Length - 1;
        }

        public _Image16G Pop()
        {
            // With three images, _end starts at 2. Pop returns items 0 and 1, and a third Pop
            // throws. One Push wraps _end from 3 to 0, and then item 2 can be taken.
            if (_begin != _end)
            {
                LoopArrayItem item = _items[_begin++];
                if (_begin == _items.Length)
                    _begin = 0;

                item.free = false;
                return item.element;
            }
                else
                throw new DorlaDorException("Нет свободного элемента в цикличном массиве");
        }


        public void Push(_Image16G elem)
        {
            LoopArrayItem item = (LoopArrayItem)elem.tag;
            item.free = true;

            if (++_end == _items.Length)
                _end = 0;

        }

        /// <summary>
        /// Найти
        /// </summary>
        private int Find(_Image16G elem)
        {
            int len = _items.Length;

            for (int cyc = 0; cyc < len; cyc++)
                if (_items[cyc].element == elem)
                    return cyc;

            return -1;
        }
    }

    class LoopArrayItem
    {
        public _Image16G element;
        public bool free = true;

        public LoopArrayItem(_Image16G elem)
        {
            element = elem;
        }

    }
}
