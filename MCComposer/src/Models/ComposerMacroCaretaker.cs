using System.Collections.ObjectModel;


namespace MCComposer.Models
{
    /// <summary>
    /// The caretaker for undo/redo operations by saving states in ComposerMacroMemento. Used to build the operations history for undo/redo commands
    /// </summary>
    public class ComposerMacroCaretaker
    {
        public ComposerMacroCaretaker()
        {
            _undoList = new RoundStack<ComposerMacroMemento>(i32CMaxElements);
            _redoList = new RoundStack<ComposerMacroMemento>(i32CMaxElements);

            _bFirstUndo = true;
            _bFirstRedo = true;

            //This is to save the initial state of the macro so we can always comeback to it
            ComposerMacroMemento mt = new ComposerMacroMemento(new ObservableCollection<IComposerFunction>());
            _undoList.Push(mt);

            _bFirstOperation = true;
        }

        public int UndoSize
        {
            get { if (_bFirstOperation) return 0;  return _undoList.Count; }
        }
        public int RedoSize
        {
            get { return _redoList.Count; }
        }
        public RoundStack<ComposerMacroMemento> RedoList
        {
            get { return _redoList; }
        }
        public RoundStack<ComposerMacroMemento> UndoList
        {
            get { return _undoList; }
        }
        public void AddUndoMemento(ComposerMacroMemento memento)
        {
            if(_bFirstOperation)
            {
                _bFirstOperation = false;
                
            }

            if (!_bFirstUndo)
            {
                //Move record to redo queue
                _undoList.Push(_redoList.Pop());
                //And clear redo queue
                _redoList.Clear();
            }

            _undoList.Push(memento);

            _bFirstUndo = true;
            _bFirstRedo = true;
        }

       
        public ComposerMacroMemento GetUndoMemento()
        {
            if (_bFirstUndo)
            {
                _redoList.Push(_undoList.Pop());
                _bFirstUndo = false;
                _bFirstRedo = true;

            }
            ComposerMacroMemento mt= null;

            if (_undoList.Count > 0)
            {
                mt = _undoList.Pop();

                //Save it in redo queue
                _redoList.Push(mt);
            }

            return mt;

        }

        public ComposerMacroMemento GetRedoMemento()
        {
            if (_bFirstRedo)
            {
                _undoList.Push(_redoList.Pop());
                _bFirstRedo = false;
                _bFirstUndo = true;

            }
            ComposerMacroMemento mt = null;

            if (_redoList.Count > 0)
            {   
                mt = _redoList.Pop();

                //Save it in undo queue
                _undoList.Push(mt);
            }

            return mt;

        }

        public void ClearMemory()
        {
            _undoList.Clear();
            _redoList.Clear();

            _bFirstUndo = true;
            _bFirstRedo = true;

            //Restore the initial state of the macro so we can always comeback to it
            _undoList.Push(new ComposerMacroMemento(new ObservableCollection<IComposerFunction>()));

            _bFirstOperation = true;
        }

        const int i32CMaxElements = 5;
        private bool _bFirstUndo;
        private bool _bFirstRedo;

        private RoundStack<ComposerMacroMemento> _undoList;
        private RoundStack<ComposerMacroMemento> _redoList;

        private bool _bFirstOperation;

    }
}
