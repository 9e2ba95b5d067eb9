// Файлы окон зовут расширения SLib (ToIntEx, SplitEx, ...), не подключая его.
global using SLib;
