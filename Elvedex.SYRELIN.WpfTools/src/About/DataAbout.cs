using System.Windows.Media;

namespace Elvedex.SYRELIN.WpfTools.About
{
    using ErrorHandling;

    /// <summary>
    /// Дополнительная информация об окне.
    /// </summary>
    public class DataAbout
    {
        /// <summary>
        /// Авторы.
        /// </summary>
        public string AutorsForDialog
        {
            get;
            set;
        }
        /// <summary>
        /// Компания.
        /// </summary>
        public string Company
        {
            get;
            set;
        }
        /// <summary>
        /// Авторские права.
        /// </summary>
        public string Copyright
        {
            get;
            set;
        }
        /// <summary>
        /// Описание.
        /// </summary>
        public string Description
        {
            get;
            set;
        }

        /// <summary>
        /// Ссылка почты.
        /// </summary>
        public string LinkMail
        {
            get
            {
                return "mailto://" + LinkMailText;
            }
        }

        /// <summary>
        /// Почта как текст.
        /// </summary>
        public string LinkMailText
        {
            get;
            set;
        }

        /// <summary>
        /// Ссылка сайта.
        /// </summary>
        public string LinkUri
        {
            get
            {
                return "http://" + LinkUriText;
            }
        }

        /// <summary>
        /// Ссылка сайта как текст.
        /// </summary>
        public string LinkUriText
        {
            get;
            set;
        }

        /// <summary>
        /// Место положения файла.
        /// </summary>
        public string Location
        {
            get;
            set;
        }

        /// <summary>
        /// Логотип.
        /// </summary>
        public ImageSource Logo
        {
            get;
            set;
        }

        /// <summary>
        /// Название сборки.
        /// </summary>
        public string Name
        {
            get;
            set;
        }

        /// <summary>
        /// Телефон.
        /// </summary>
        public string Phone
        {
            get;
            set;
        }

        /// <summary>
        /// Регистрационные данные.
        /// </summary>
        public string Register
        {
            get;
            set;
        }

        /// <summary>
        /// Заголовок группы авторов.
        /// </summary>
        public string TitleAutorsForDialog
        {
            get;
            set;
        }

        /// <summary>
        /// Заголовок группы регистрации продукта.
        /// </summary>
        public string TitleRegisrgy
        {
            get;
            set;
        }

        /// <summary>
        /// Заголовок окна.
        /// </summary>
        public string TitleWindow
        {
            get
            {
                // The title is computed from Name each time it is read. Since no change is
                // notified, the title shows whatever Name held when the binding first read it.
                return string.Format("{0} \"{1}\"", Properties.Resources.AboutProgram, Name);
            }
        }

        /// <summary>
        /// Версия.
        /// </summary>
        public string Version
        {
            get;
            set;
        }
    }
}
