/*
 * Classes whose names match the four tables read through DAO.Localiza. DAO fills each property
 * from the column of the same name and converts the value to the type inside the Nullable, so a
 * column value that cannot be converted makes the search fail.
 */
using System;

namespace AutoImportSvc
{
    // Rows of the company database read through IxvovikDAO2.DAO. A null property is not used as
    // a search condition.

    public class AIPadrao
    {
        public int? Local_Op { get; set; }
        public string Maquina_Remota { get; set; }
    }

    public class AIMaquina
    {
        /// <summary>
        /// Tests store either this computer's name or its first IP address here.
        /// </summary>
        public string Maquina { get; set; }
        public int? Cod_Assunto { get; set; }
        public int? Cod_Operador { get; set; }
        public string Pasta { get; set; }
    }

    public class AIHorario
    {
        public int? Cod_Assunto { get; set; }
        public DateTime? Hora1 { get; set; }
        public DateTime? Hora2 { get; set; }
        public DateTime? Hora3 { get; set; }
        public DateTime? Hora4 { get; set; }
        public DateTime? Hora5 { get; set; }
    }

    public class AIView
    {
        public int? Cod_View { get; set; }
        public string Descr_View { get; set; }
        public string Maquina_View { get; set; }
        public DateTime? Hora1 { get; set; }
        public DateTime? Hora2 { get; set; }
        public DateTime? Hora3 { get; set; }
        public DateTime? Hora4 { get; set; }
        public DateTime? Hora5 { get; set; }
    }
}
