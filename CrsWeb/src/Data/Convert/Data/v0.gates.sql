-- Шлюз для відправки звітів. Адреса вказує на цю машину (локальний шлюз);
-- для іншого шлюзу змініть GATES.GATE.
INSERT INTO gates (id, name, email, gate, disabled) VALUES
(1, 'Локальний шлюз', 'gate@localhost', 'http://127.0.0.1:5081/gate', 0);
