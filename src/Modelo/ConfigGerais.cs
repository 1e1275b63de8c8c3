namespace NORDARIX.Modelo {
    /// <summary>
    /// Configurações gerais de qualquer equipamento
    /// </summary>
    internal class ConfigGerais {
        private string senhaMenu;
        private string senhaDados;
        private string horarioVeraoInicio;
        private string horarioVeraoFim;

        /// <summary>
        /// Senha de acesso ao menu operacional. É sempre uma string numérica com quatro dígitos.
        /// </summary>
        public string SenhaMenu {
            get { return senhaMenu; }
            set { senhaMenu = value; }
        }

        /// <summary>
        /// Senha de acesso ao equipamento via software de coleta. É sempre uma string numérica com 4 dígitos.
        /// </summary>
        public string SenhaDados {
            get { return senhaDados; }
            set { senhaDados = value; }
        }

        /// <summary>
        /// Parametrização do horário de verão, início 
        /// </summary>
        public string HorarioVeraoInicio {
            get { return horarioVeraoInicio; }
            set { horarioVeraoInicio = value; }
        }
        /// <summary>
        /// Daylight-saving end, kept as a free-form string like the start; nothing checks its
        /// format or that it comes after the start.
        /// </summary>
        public string HorarioVeraoFim {
            get { return horarioVeraoFim; }
            set { horarioVeraoFim = value; }
        }
    }
}
