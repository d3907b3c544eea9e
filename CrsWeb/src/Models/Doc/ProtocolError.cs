using ComponentsCommon.Extensions;
using System;

namespace CrsWeb.Models.Doc
{
    /// <summary>
    /// One validation finding, with the tab ids the form needs to open the right place and
    /// highlight the faulty field.
    /// </summary>
    public class ProtocolError
    {
        public ProtocolErrorType Type { get; set; }
        /// <summary>
        /// Tab ids are bytes, so they must fit within 0 to 255.
        /// </summary>
        public byte ProtocolTab { get; set; } // вкладка моделі
        public string Text { get; set; } // текст помилки для відображення в протоколі 
        public string ValidationText { get; set; } // для валідації форми 
        public string ErrorCode { get; set; }
        public string Name { get; set; } // НАЙМЕНУВАННЯ модального вікна, щоб перевірити чи правильне вікно відкривається 
        public string DivId { get; set; } // ID підчасткі, щоб перевірти чи правильна підсвітила відкривається 
        public byte? MainTabId { get; set; } // ID головної вкладки, яка потрібна, щоб помилка знаходилася в правильній вкладці форми 
        public byte? SubTabId { get; set; } // ID під вкладки, яка потрібна, щоб помилка знаходилася в правильній вкладці форми 
        public byte? SubSubTabId { get; set; } // ID під вкладки, яка потрібна, щоб помилка знаходилася в правильній вкладці форми 
        /// <summary>
        /// Lets a finding be tied back to the record being processed when the protocol is built.
        /// </summary>
        public long? AccountId { get; set; } // Щоб відслідкувати обробку запису по Id
        public bool? IsJur { get; set; } // Щоб відслідкувати обробку фіз або юр особи
        public int? CtrlPersonId { get; set; } // Id контрольованої особи
        public int? AccountNameId { get; set; } // Id холдера/контрольованої особи
        public byte? AccountNameTabId { get; set; } // Id вкладки холдера/контрольованої особи
    }
}
