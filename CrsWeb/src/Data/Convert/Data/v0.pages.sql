-- Коренева сторінка довідки і підказок (PageStore: корінь з ID 0, батько -1; Components:Page:HintId = 0)
INSERT INTO pages (id, parent, tp, disabled, showinmenu) VALUES (0, -1, 1, 0, 1);
INSERT INTO pagedata (page, lang, name, title, url, content, disabled, datecreate, datemode) VALUES
(0, 1, 'Довідка', 'Довідка', 'index', '', 0, now(), now());
