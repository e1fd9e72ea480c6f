/*
 * Holds every UI text in one static table keyed by name, where each row lists one text per locale
 * in the order of Locales. Get turns a locale into a column index with IndexOf and reads that
 * position from the row. Adding a locale therefore means appending it to Locales and adding an
 * entry at the same position in every row. Some texts hold a {0} placeholder for a value.
 * KeyPress.KeyOf reads only the first bracket pair, so each text carries at most one hotkey.
 */
using System;
using System.Collections.Generic;

namespace Evrimex.CPDT.UICore.Localization
{
    /// <summary>
    /// The UI texts. Each row holds one text in the order of <see cref="Locales"/>.
    /// A key in square brackets is a keyboard key: it stays the same Latin key in every language.
    /// </summary>
    public static class Strings
    {
        /// <summary>
        /// Codes are matched exactly, including case, by Array.IndexOf, so a regional form or a
        /// differently cased code finds no column. Order matters because the position here is the
        /// index into each row.
        /// </summary>
        public static readonly string[] Locales = { "en", "ru", "pl", "fr", "zh", "zht" };

        /// <summary>
        /// The ordinal comparer makes keys case-sensitive. Every row needs exactly as many entries
        /// as Locales; a shorter row makes Get throw IndexOutOfRangeException for the missing
        /// locales. The initializer throws on a duplicate key when the type initializes.
        /// </summary>
        private static readonly Dictionary<string, string[]> table = new Dictionary<string, string[]>(StringComparer.Ordinal)
        {
            ["AvailableDrives"] = new[] { "Available drives:", "Доступные диски:", "Dostępne dyski:", "Disques disponibles :", "可用驱动器：", "可用磁碟機：" },
            ["AndroidSameAliases"] = new[] { "the same storage under two names", "одно и то же хранилище под двумя именами", "ta sama pamięć pod dwiema nazwami", "le même stockage sous deux noms", "同一存储空间的两个名称", "同一儲存空間的兩個名稱" },
            ["Close"] = new[] { "[Esc] close", "[Esc] закрыть", "[Esc] zamknij", "[Esc] fermer", "[Esc] 关闭", "[Esc] 關閉" },
            ["DbNotAvailable"] = new[] { "Results DB is not available: test history won't be kept", "База результатов недоступна: история тестов не сохранится", "Baza wyników niedostępna: historia testów nie będzie zapisywana", "Base des résultats indisponible : l'historique ne sera pas conservé", "结果数据库不可用：不会保存测试历史", "結果資料庫無法使用：不會保存測試歷史" },
            ["FileSizeOption"] = new[] { "[F]ile size", "[F] Размер файла", "[F] Rozmiar pliku", "Taille du [F]ichier", "[F] 文件大小", "[F] 檔案大小" },
            ["WriteBufferingOption"] = new[] { "[W]rite buffering", "[W] Буферизация записи", "[W] Buforowanie zapisu", "[W] Tampon d'écriture", "[W] 写入缓冲", "[W] 寫入緩衝" },
            ["MemCacheOption"] = new[] { "[M]emory cache", "[M] Кэш в памяти", "[M] Pamięć podręczna", "[M]émoire cache", "[M] 内存缓存", "[M] 記憶體快取" },
            ["CsvOption"] = new[] { "[C]SV file", "Файл [C]SV", "Plik [C]SV", "Fichier [C]SV", "[C]SV 文件", "[C]SV 檔案" },
            ["WhiteTheme"] = new[] { "White [T]heme", "[T] Светлая тема", "[T] Jasny motyw", "[T]hème clair", "[T] 白色主题", "[T] 白色主題" },
            ["SimpleUIOption"] = new[] { "[S]imple UI", "[S] Простой интерфейс", "[S] Prosty interfejs", "Interface [S]imple", "[S] 简洁界面", "[S] 簡潔介面" },
            ["Language"] = new[] { "[L]anguage", "[L] Язык", "[L] Język", "[L]angue", "[L] 语言", "[L] 語言" },
            ["Block"] = new[] { "Block", "Блок", "Blok", "Bloc", "块", "區塊" },
            ["TestNotEnoughMemory"] = new[] { "Not enough memory", "Недостаточно памяти", "Za mało pamięci", "Mémoire insuffisante", "内存不足", "記憶體不足" },
            ["Min"] = new[] { "min", "мин", "min.", "min.", "最小", "最小" },
            ["Max"] = new[] { "max", "макс", "maks.", "max.", "最大", "最大" },
            ["ModeH"] = new[] { "mode", "мода", "moda", "mode", "众数", "眾數" },
            ["SeqWrite"] = new[] { "Sequential write", "Последовательная запись", "Zapis sekwencyjny", "Écriture séquentielle", "顺序写入", "循序寫入" },
            ["SeqRead"] = new[] { "Sequential read", "Последовательное чтение", "Odczyt sekwencyjny", "Lecture séquentielle", "顺序读取", "循序讀取" },
            ["RandWrite"] = new[] { "Random write", "Случайная запись", "Zapis losowy", "Écriture aléatoire", "随机写入", "隨機寫入" },
            ["RandRead"] = new[] { "Random read", "Случайное чтение", "Odczyt losowy", "Lecture aléatoire", "随机读取", "隨機讀取" },
            ["MemCopy"] = new[] { "Memory copy", "Копирование в памяти", "Kopiowanie w pamięci", "Copie en mémoire", "内存复制", "記憶體複製" },
            ["SeqWriteShort"] = new[] { "Seq W", "Посл. З", "Sekw. Z", "Séq. É", "顺序写", "循序寫" },
            ["SeqReadShort"] = new[] { "Seq R", "Посл. Ч", "Sekw. O", "Séq. L", "顺序读", "循序讀" },
            ["RandWriteShort"] = new[] { "Rand W", "Случ. З", "Los. Z", "Aléa. É", "随机写", "隨機寫" },
            ["RandReadShort"] = new[] { "Rand R", "Случ. Ч", "Los. O", "Aléa. L", "随机读", "隨機讀" },
            ["MemCopyShort"] = new[] { "Mem", "Пам.", "Pam.", "Mém.", "内存", "記憶體" },
            ["OptionsLink"] = new[] { "[O]ptions", "[O] Настройки", "[O]pcje", "[O]ptions", "[O] 选项", "[O] 選項" },
            ["SessionsLink"] = new[] { "[H]istory", "[H] История", "[H]istoria", "[H]istorique", "[H] 历史", "[H] 歷史" },
            ["BreakTestLink"] = new[] { "[B]reak test", "[B] Прервать тест", "[B] Przerwij test", "[B] Interrompre le test", "[B] 中断测试", "[B] 中斷測試" },
            ["Share"] = new[] { "share", "поделиться", "udostępnij", "partager", "分享", "分享" },
            ["On"] = new[] { "on", "вкл", "wł.", "activé", "开", "開" },
            ["Off"] = new[] { "off", "выкл", "wył.", "désactivé", "关", "關" },
            ["StatusTesting"] = new[] { "Testing {0}...", "Тестирование {0}...", "Testowanie {0}...", "Test de {0} en cours...", "正在测试 {0}...", "正在測試 {0}..." },
            ["StatusCompleted"] = new[] { "Test completed", "Тест завершён", "Test zakończony", "Test terminé", "测试完成", "測試完成" },
            ["StatusBroken"] = new[] { "Test broken", "Тест прерван", "Test przerwany", "Test interrompu", "测试已中断", "測試已中斷" },
            ["StatusFailed"] = new[] { "Test failed", "Тест не удался", "Test nie powiódł się", "Échec du test", "测试失败", "測試失敗" },
            ["PreparingFile"] = new[] { "Preparing the test file...", "Подготовка тестового файла...", "Przygotowywanie pliku testowego...", "Préparation du fichier de test...", "正在准备测试文件...", "正在準備測試檔案..." },
            ["DriveFree"] = new[] { "{0} free", "свободно {0}", "wolne: {0}", "{0} libres", "可用 {0}", "可用 {0}" },
            ["DriveNotEnoughSpace"] = new[] { "{0} free, too little for the test file", "свободно {0}, мало для тестового файла", "wolne: {0}, za mało na plik testowy", "{0} libres, trop peu pour le fichier de test", "可用 {0}，不足以容纳测试文件", "可用 {0}，不足以容納測試檔案" },
        };

        /// <summary>All keys of the table.</summary>
        public static IEnumerable<string> Keys => table.Keys;

        /// <summary>The position of a locale in <see cref="Locales"/>, or -1.</summary>
        public static int IndexOf(string locale) => Array.IndexOf(Locales, locale);

        /// <summary>The text for a key in a locale; null when the key or the locale is unknown.</summary>
        public static string Get(string locale, string key)
        {
            // Example: Get("fr", "Close") finds index 3 and returns "[Esc] fermer". A null locale
            // gives -1, because Locales contains no null.
            int i = IndexOf(locale);
            // The key is tested for null first, because Dictionary.TryGetValue throws
            // ArgumentNullException on a null key.
            if (key == null || i < 0 || !table.TryGetValue(key, out string[] row))
            {
                return null;
            }
            // There is no fallback to another locale. The entry in the found column is returned as
            // it is, including any placeholder.
            return row[i];
        }
    }
}
