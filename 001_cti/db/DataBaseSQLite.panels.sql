-- Keys of DirectoryPanel, Bookmark, TransferPopUp, ProgressBar and SettingPanel (rows of DataBaseSQLite.sql are reused where one fits).
INSERT INTO language (name, fr, en) VALUES ('bookmark_title', 'Favoris', 'Bookmarks');
INSERT INTO language (name, fr, en) VALUES ('transfer_popup_title', 'Transférer l''appel vers', 'Transfer the call to');
INSERT INTO language (name, fr, en) VALUES ('setting_others_title_tab', 'Paramètres', 'Settings');
INSERT INTO language (name, fr, en) VALUES ('setting_display_title', 'Affichage', 'Display');
INSERT INTO language (name, fr, en) VALUES ('setting_zoom_text', 'Zoom', 'Zoom');
INSERT INTO language (name, fr, en) VALUES ('setting_language_text', 'Langue (au prochain démarrage)', 'Language (at next start)');
INSERT INTO style (name, data) VALUES ('progress_bar_margin', '5,8,5,8');
INSERT INTO style (name, data) VALUES ('progress_bar_color', '255,46,158,79');
INSERT INTO style (name, data) VALUES ('progress_bar_background_color', '255,230,230,230');
INSERT INTO image (name, data) VALUES ('mobile', '<Viewbox xmlns="http://schemas.microsoft.com/winfx/2006/xaml/presentation" Width="24" Height="24"><Rectangle Width="24" Height="24" Fill="Transparent"/></Viewbox>');
INSERT INTO image (name, data) VALUES ('mobile_hover', '<Viewbox xmlns="http://schemas.microsoft.com/winfx/2006/xaml/presentation" Width="24" Height="24"><Rectangle Width="24" Height="24" Fill="Transparent"/></Viewbox>');
INSERT INTO image (name, data) VALUES ('mobile_hold', '<Viewbox xmlns="http://schemas.microsoft.com/winfx/2006/xaml/presentation" Width="24" Height="24"><Rectangle Width="24" Height="24" Fill="Transparent"/></Viewbox>');
INSERT INTO image (name, data) VALUES ('phone_hover', '<Viewbox xmlns="http://schemas.microsoft.com/winfx/2006/xaml/presentation" Width="24" Height="24"><Rectangle Width="24" Height="24" Fill="Transparent"/></Viewbox>');
INSERT INTO image (name, data) VALUES ('phone_hold', '<Viewbox xmlns="http://schemas.microsoft.com/winfx/2006/xaml/presentation" Width="24" Height="24"><Rectangle Width="24" Height="24" Fill="Transparent"/></Viewbox>');
